/*
 * A panel that is transparent and paints its background with the current skin's popup-menu
 * background glyph, looked up on each paint; if none is found, nothing is drawn.
 */
#region

using System.Drawing;
using System.Windows.Forms;
using Elegant.Ui;

#endregion

namespace TeltaDex
{
    sealed class TransparentPanel : System.Windows.Forms.Panel
    {
        public TransparentPanel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            var glyph = SkinManager.GetGlyph("PopupMenu.Normal.Background") as TextureGlyph;
            if (glyph == null) return;

            glyph.Render(this, e.Graphics, ClientRectangle);
        }
    }
}
