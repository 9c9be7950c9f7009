// Stand-in for PocketNerd.Windows.Forms' TextBox, which no package registry serves: only what TeltaDex calls, built on Windows Forms' TextBox and a balloon ToolTip.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PocketNerd.Windows.Forms
{
    public class TextBox : System.Windows.Forms.TextBox
    {
        private readonly ToolTip _balloon;

        public TextBox(IContainer container)
        {
            container.Add(this);
            _balloon = new ToolTip(container) { IsBalloon = true };
        }

        public void ShowBalloon(string text)
        {
            _balloon.Show(text, this, new Point(Width / 2, Height), 5000);
        }
    }
}
