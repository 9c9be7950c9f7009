/*
 * A button that draws itself with four texture glyphs registered with the Elegant.Ui SkinManager
 * under the Vista product. Its static constructor registers the glyphs and a ButtonSkin named
 * VistaNextButton before any instance exists. ContextId returns that same name, and OnSkinChanged
 * then points each button state at one of the four glyphs.
 */
using System;
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex
{
    internal class VistaStyleNextButton : Button
    {
        static VistaStyleNextButton()
        {
            AddSkin();
        }

        private static void AddSkin()
        {
            if (!SkinManager.ContainsProduct("Vista")) SkinManager.AddProduct("Vista");

            Glyph glyph;
            // Only the Normal glyph name is checked: if it already exists, the whole registration
            // is skipped, including the Vista skin.
            if (SkinManager.TryGetGlyph("VistaNextButton.Normal", out glyph)) return;

            // Each cast relies on AddNewGlyph returning an instance of the requested TextureGlyph
            // type.
            var normalGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista",
                                                                     typeof(TextureGlyph),
                                                                     "VistaNextButton.Normal");
            normalGlyph.Texture = Resources.NextButtonNormal;

            var hoveredGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista",
                                                                      typeof(TextureGlyph),
                                                                      "VistaNextButton.Hovered");
            hoveredGlyph.Texture = Resources.NextButtonHovered;

            var pressedGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista",
                                                                 typeof(TextureGlyph),
                                                                 "VistaNextButton.Pressed");
            pressedGlyph.Texture = Resources.NextButtonPressed;

            var disabledGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista",
                                                                   typeof(TextureGlyph),
                                                                   "VistaNextButton.Disabled");
            disabledGlyph.Texture = Resources.NextButtonDisabled;

            // The skin is added after its glyphs, under the name that ContextId returns.
            SkinManager.AddNewSkin("Vista", typeof(ButtonSkin), "VistaNextButton");
        }

        public VistaStyleNextButton()
        {
            // Size comes from the normal-state image only.
            Size = Resources.NextButtonNormal.Size;
        }

        protected override void OnSkinChanged(EventArgs e)
        {
            base.OnSkinChanged(e);

            // Runs after base has applied the skin, then replaces the background glyph name for
            // each state.
            Skin.GetPaintInformation(ButtonState.Normal).BackgroundGlyphName = "VistaNextButton.Normal";
            Skin.GetPaintInformation(ButtonState.Hovered).BackgroundGlyphName = "VistaNextButton.Hovered";
            Skin.GetPaintInformation(ButtonState.Pressed).BackgroundGlyphName = "VistaNextButton.Pressed";
            Skin.GetPaintInformation(ButtonState.Disabled).BackgroundGlyphName = "VistaNextButton.Disabled";

            // Checked and transition states reuse the four glyphs: Checked looks pressed,
            // NormalToChecked looks normal, and the other transitions look hovered.
            Skin.GetPaintInformation(ButtonState.NormalToChecked).BackgroundGlyphName = "VistaNextButton.Normal";
            Skin.GetPaintInformation(ButtonState.CheckedToNormal).BackgroundGlyphName = "VistaNextButton.Hovered";
            Skin.GetPaintInformation(ButtonState.CheckedToHovered).BackgroundGlyphName = "VistaNextButton.Hovered";
            Skin.GetPaintInformation(ButtonState.Checked).BackgroundGlyphName = "VistaNextButton.Pressed";
            Skin.GetPaintInformation(ButtonState.HoveredToNormal).BackgroundGlyphName = "VistaNextButton.Hovered";
        }

        public override string ContextId
        {
            get { return "VistaNextButton"; }
        }
    }
}
