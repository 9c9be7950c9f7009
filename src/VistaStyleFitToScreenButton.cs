/*
 * Adds a fit-to-screen button skin to the Vista product and makes each instance paint with it. The
 * static constructor adds four texture glyphs and the skin before the first instance exists, and
 * skips this if the Normal glyph is already registered. Each instance sizes itself to the normal
 * bitmap. On every skin change, the button points each button state at one of the four glyphs.
 */
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex
{
    internal class VistaStyleFitToScreenButton : Button
    {
        /// <summary>
        /// Runs before the first instance is built, so the glyphs exist before any OnSkinChanged
        /// names them.
        /// </summary>
        static VistaStyleFitToScreenButton()
        {
            AddSkin();
        }

        private static void AddSkin()
        {
            // Glyphs and the skin are added under the Vista product, so it must exist first;
            // another Vista-style button may already have added it.
            if (!SkinManager.ContainsProduct("Vista"))
                SkinManager.AddProduct("Vista");

            Glyph g;
            // The Normal glyph marks the whole set: if it is found, nothing more is added, so a
            // second run does not register duplicates.
            if (SkinManager.TryGetGlyph("VistaStyleFitToScreenButton.Normal", out g))
                return;

            // Each cast assumes AddNewGlyph returns an instance of the requested TextureGlyph
            // type.
            var fitToScreenButtonNormalGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleFitToScreenButton.Normal");
            fitToScreenButtonNormalGlyph.Texture = Resources.FitToScreenButtonNormal;
            var fitToScreenButtonHoveredGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleFitToScreenButton.Hovered");
            fitToScreenButtonHoveredGlyph.Texture = Resources.FitToScreenButtonHovered;
            var fitToScreenButtonPressedGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleFitToScreenButton.Pressed");
            fitToScreenButtonPressedGlyph.Texture = Resources.FitToScreenButtonPressed;
            var fitToScreenButtonDisabledGlyph = (TextureGlyph)SkinManager.AddNewGlyph("Vista", typeof(TextureGlyph), "VistaStyleFitToScreenButton.Disabled");
            fitToScreenButtonDisabledGlyph.Texture = Resources.FitToScreenButtonDisabled;

            // Registered under the same name that ContextId returns.
            SkinManager.AddNewSkin("Vista", typeof(ButtonSkin), "VistaStyleFitToScreenButton");
        }

        public VistaStyleFitToScreenButton()
        {
            // Sizes the control to the Normal texture's bitmap.
            Size = Resources.FitToScreenButtonNormal.Size;
        }

        /// <summary>
        /// Glyph names are set again after the base handler on every skin change. Checked states
        /// reuse the four plain glyphs.
        /// </summary>
        protected override void OnSkinChanged(System.EventArgs e)
        {
            base.OnSkinChanged(e);

            Skin.GetPaintInformation(ButtonState.Normal).BackgroundGlyphName = "VistaStyleFitToScreenButton.Normal";
            Skin.GetPaintInformation(ButtonState.Hovered).BackgroundGlyphName = "VistaStyleFitToScreenButton.Hovered";
            Skin.GetPaintInformation(ButtonState.Pressed).BackgroundGlyphName = "VistaStyleFitToScreenButton.Pressed";
            Skin.GetPaintInformation(ButtonState.Disabled).BackgroundGlyphName = "VistaStyleFitToScreenButton.Disabled";
            // The checked states map onto the same four glyphs as the plain states.
            Skin.GetPaintInformation(ButtonState.CheckedNormal).BackgroundGlyphName = "VistaStyleFitToScreenButton.Normal";
            Skin.GetPaintInformation(ButtonState.CheckedDisabled).BackgroundGlyphName = "VistaStyleFitToScreenButton.Disabled";
            Skin.GetPaintInformation(ButtonState.CheckedHovered).BackgroundGlyphName = "VistaStyleFitToScreenButton.Hovered";
            Skin.GetPaintInformation(ButtonState.CheckedPressed).BackgroundGlyphName = "VistaStyleFitToScreenButton.Pressed";
            // Of the indeterminate states, only the hovered one is given a glyph here.
            Skin.GetPaintInformation(ButtonState.IndeterminateHovered).BackgroundGlyphName = "VistaStyleFitToScreenButton.Hovered";

        }

        /// <summary>
        /// Same string as the skin name registered in AddSkin.
        /// </summary>
        public override string ContextId => "VistaStyleFitToScreenButton";
    }
}
