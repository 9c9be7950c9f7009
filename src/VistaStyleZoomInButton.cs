/*
 * Adds a zoom-in button skin to the Vista product and makes each instance paint with it. The
 * static constructor registers four texture glyphs and a ButtonSkin, unless the Normal glyph
 * already exists. Each instance takes the size of the normal bitmap. OnSkinChanged then maps each
 * button state onto one of those glyphs by name.
 */
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex
{
    internal class VistaStyleZoomInButton : Button
    {
        /// <summary>
        /// Runs once, before the first instance is built, so the glyph names used in OnSkinChanged
        /// are already registered.
        /// </summary>
        static VistaStyleZoomInButton()
        {
            AddSkin();
        }

        private static void AddSkin()
        {
            // This product may already have been added by another Vista-style button; glyphs and
            // the skin are added under it.
            if (!SkinManager.ContainsProduct("Vista"))
                SkinManager.AddProduct("Vista");

            Glyph g;
            // The Normal glyph stands for the whole set, so finding it means the other three
            // glyphs and the skin are not added again.
            if (SkinManager.TryGetGlyph("VistaStyleZoomInButton.Normal", out g))
                return;

            // Each cast assumes AddNewGlyph returns an instance of the requested TextureGlyph
            // type.
            var zoomInButtonNormalGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleZoomInButton.Normal");
            zoomInButtonNormalGlyph.Texture = Resources.ZoomInButtonNormal;
            var zoomInButtonHoveredGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleZoomInButton.Hovered");
            zoomInButtonHoveredGlyph.Texture = Resources.ZoomInButtonHovered;
            var zoomInButtonPressedGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleZoomInButton.Pressed");
            zoomInButtonPressedGlyph.Texture = Resources.ZoomInButtonPressed;
            var zoomInButtonDisabledGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleZoomInButton.Disabled");
            zoomInButtonDisabledGlyph.Texture = Resources.ZoomInButtonDisabled;

            // The skin name equals the ContextId string.
            SkinManager.AddNewSkin("Vista", typeof(ButtonSkin), "VistaStyleZoomInButton");
        }

        public VistaStyleZoomInButton()
        {
            // Sizes the control to the Normal texture's bitmap.
            Size = Resources.ZoomInButtonNormal.Size;
        }

        /// <summary>
        /// The glyph names are reapplied after the base call on every skin change. Checked and
        /// indeterminate states reuse the Normal, Hovered, Pressed and Disabled glyphs.
        /// </summary>
        protected override void OnSkinChanged(System.EventArgs e)
        {
            base.OnSkinChanged(e);

            Skin.GetPaintInformation(ButtonState.Normal).BackgroundGlyphName = "VistaStyleZoomInButton.Normal";
            Skin.GetPaintInformation(ButtonState.Hovered).BackgroundGlyphName = "VistaStyleZoomInButton.Hovered";
            Skin.GetPaintInformation(ButtonState.Pressed).BackgroundGlyphName = "VistaStyleZoomInButton.Pressed";
            Skin.GetPaintInformation(ButtonState.Disabled).BackgroundGlyphName = "VistaStyleZoomInButton.Disabled";
            Skin.GetPaintInformation(ButtonState.CheckedNormal).BackgroundGlyphName = "VistaStyleZoomInButton.Normal";
            Skin.GetPaintInformation(ButtonState.CheckedDisabled).BackgroundGlyphName = "VistaStyleZoomInButton.Disabled";
            Skin.GetPaintInformation(ButtonState.CheckedHovered).BackgroundGlyphName = "VistaStyleZoomInButton.Hovered";
            Skin.GetPaintInformation(ButtonState.CheckedPressed).BackgroundGlyphName = "VistaStyleZoomInButton.Pressed";
            // Only the hovered indeterminate state is given a glyph here.
            Skin.GetPaintInformation(ButtonState.IndeterminateHovered).BackgroundGlyphName = "VistaStyleZoomInButton.Hovered";

        }

        /// <summary>
        /// Must match the skin name added in AddSkin.
        /// </summary>
        public override string ContextId => "VistaStyleZoomInButton";
    }
}
