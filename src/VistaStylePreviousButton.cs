/*
 * A button skinned through the Elegant.Ui SkinManager with four textures, one each for the normal,
 * hovered, pressed and disabled states, under the Vista product. The static constructor registers
 * these glyphs and a ButtonSkin called VistaPreviousButton once for the type. ContextId returns
 * the skin name, and OnSkinChanged maps every button state onto one of the glyphs.
 */
using System;
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex
{
    internal class VistaStylePreviousButton : Button
    {
        static VistaStylePreviousButton()
        {
            AddSkin();
        }

        private static void AddSkin()
        {
            // The Vista product is created only if it is not already present.
            if (!SkinManager.ContainsProduct("Vista")) SkinManager.AddProduct("Vista");

            Glyph glyph;
            // Existence of the Normal glyph alone decides whether to skip registering all glyphs
            // and the skin.
            if (SkinManager.TryGetGlyph("VistaPreviousButton.Normal", out glyph)) return;

            // The casts assume AddNewGlyph returns a TextureGlyph for the requested type.
            var normalGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista",
                                                                     typeof(TextureGlyph),
                                                                     "VistaPreviousButton.Normal");
            normalGlyph.Texture = Resources.PreviousButtonNormal;

            var hoveredGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista",
                                                                      typeof(TextureGlyph),
                                                                      "VistaPreviousButton.Hovered");
            hoveredGlyph.Texture = Resources.PreviousButtonHovered;

            var pressedGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista",
                                                                 typeof(TextureGlyph),
                                                                 "VistaPreviousButton.Pressed");
            pressedGlyph.Texture = Resources.PreviousButtonPressed;

            var disabledGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista",
                                                                   typeof(TextureGlyph),
                                                                   "VistaPreviousButton.Disabled");
            disabledGlyph.Texture = Resources.PreviousButtonDisabled;

            // Registered last, after its glyphs, under the same name that ContextId returns.
            SkinManager.AddNewSkin("Vista", typeof(ButtonSkin), "VistaPreviousButton");
        }

        public VistaStylePreviousButton()
        {
            // Takes its size from the normal-state image.
            Size = Resources.PreviousButtonNormal.Size;
        }

        protected override void OnSkinChanged(EventArgs e)
        {
            base.OnSkinChanged(e);

            // Runs after base.OnSkinChanged so these glyph names replace those of the assigned
            // skin.
            Skin.GetPaintInformation(ButtonState.Normal).BackgroundGlyphName = "VistaPreviousButton.Normal";
            Skin.GetPaintInformation(ButtonState.Hovered).BackgroundGlyphName = "VistaPreviousButton.Hovered";
            Skin.GetPaintInformation(ButtonState.Pressed).BackgroundGlyphName = "VistaPreviousButton.Pressed";
            Skin.GetPaintInformation(ButtonState.Disabled).BackgroundGlyphName = "VistaPreviousButton.Disabled";

            // No separate checked artwork exists: Checked reuses the pressed glyph,
            // NormalToChecked the normal glyph, and the other transitions the hovered glyph.
            Skin.GetPaintInformation(ButtonState.NormalToChecked).BackgroundGlyphName = "VistaPreviousButton.Normal";
            Skin.GetPaintInformation(ButtonState.CheckedToNormal).BackgroundGlyphName = "VistaPreviousButton.Hovered";
            Skin.GetPaintInformation(ButtonState.CheckedToHovered).BackgroundGlyphName = "VistaPreviousButton.Hovered";
            Skin.GetPaintInformation(ButtonState.Checked).BackgroundGlyphName = "VistaPreviousButton.Pressed";
            Skin.GetPaintInformation(ButtonState.HoveredToNormal).BackgroundGlyphName = "VistaPreviousButton.Hovered";
        }

        public override string ContextId
        {
            get { return "VistaPreviousButton"; }
        }
    }
}
