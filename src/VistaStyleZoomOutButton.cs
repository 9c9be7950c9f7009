/*
 * Adds a zoom-out button skin to the Vista product and makes each instance paint with it. The
 * static constructor registers four texture glyphs and a ButtonSkin, and returns early when the
 * Normal glyph is already present. Each instance takes the size of the normal bitmap.
 * OnSkinChanged then points every button state it sets at one of those glyphs by name.
 */
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex
{
    internal class VistaStyleZoomOutButton : Button
    {
        /// <summary>
        /// Runs once, before the first instance is built, so the glyphs named in OnSkinChanged
        /// exist by then.
        /// </summary>
        static VistaStyleZoomOutButton()
        {
            AddSkin();
        }

        private static void AddSkin()
        {
            // Another Vista-style button may have added this product already; the glyphs and the
            // skin below are registered under it.
            if (!SkinManager.ContainsProduct("Vista"))
                SkinManager.AddProduct("Vista");

            Glyph g;
            // The Normal glyph serves as the marker for the whole set, so a repeat run adds
            // nothing.
            if (SkinManager.TryGetGlyph("VistaStyleZoomOutButton.Normal", out g))
                return;

            // Each cast assumes AddNewGlyph returns an instance of the requested TextureGlyph
            // type.
            var zoomOutButtonNormalGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleZoomOutButton.Normal");
            zoomOutButtonNormalGlyph.Texture = Resources.ZoomOutButtonNormal;
            var zoomOutButtonHoveredGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleZoomOutButton.Hovered");
            zoomOutButtonHoveredGlyph.Texture = Resources.ZoomOutButtonHovered;
            var zoomOutButtonPressedGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleZoomOutButton.Pressed");
            zoomOutButtonPressedGlyph.Texture = Resources.ZoomOutButtonPressed;
            var zoomOutButtonDisabledGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleZoomOutButton.Disabled");
            zoomOutButtonDisabledGlyph.Texture = Resources.ZoomOutButtonDisabled;

            // The skin name equals the ContextId string.
            SkinManager.AddNewSkin("Vista", typeof(ButtonSkin), "VistaStyleZoomOutButton");
        }

        public VistaStyleZoomOutButton()
        {
            // Sizes the control to the Normal texture's bitmap.
            Size = Resources.ZoomOutButtonNormal.Size;
        }

        /// <summary>
        /// The glyph names are reapplied after the base call on every skin change. Checked and
        /// indeterminate states reuse the Normal, Hovered, Pressed and Disabled glyphs.
        /// </summary>
        protected override void OnSkinChanged(System.EventArgs e)
        {
            base.OnSkinChanged(e);

            Skin.GetPaintInformation(ButtonState.Normal).BackgroundGlyphName = "VistaStyleZoomOutButton.Normal";
            Skin.GetPaintInformation(ButtonState.Hovered).BackgroundGlyphName = "VistaStyleZoomOutButton.Hovered";
            Skin.GetPaintInformation(ButtonState.Pressed).BackgroundGlyphName = "VistaStyleZoomOutButton.Pressed";
            Skin.GetPaintInformation(ButtonState.Disabled).BackgroundGlyphName = "VistaStyleZoomOutButton.Disabled";
            Skin.GetPaintInformation(ButtonState.CheckedNormal).BackgroundGlyphName = "VistaStyleZoomOutButton.Normal";
            Skin.GetPaintInformation(ButtonState.CheckedDisabled).BackgroundGlyphName = "VistaStyleZoomOutButton.Disabled";
            Skin.GetPaintInformation(ButtonState.CheckedHovered).BackgroundGlyphName = "VistaStyleZoomOutButton.Hovered";
            Skin.GetPaintInformation(ButtonState.CheckedPressed).BackgroundGlyphName = "VistaStyleZoomOutButton.Pressed";
            // Only the hovered indeterminate state is given a glyph here.
            Skin.GetPaintInformation(ButtonState.IndeterminateHovered).BackgroundGlyphName = "VistaStyleZoomOutButton.Hovered";

        }

        /// <summary>
        /// Must match the skin name added in AddSkin.
        /// </summary>
        public override string ContextId => "VistaStyleZoomOutButton";
    }
}
