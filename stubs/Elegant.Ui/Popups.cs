// Stand-in for the Elegant.Ui ribbon control library, which no package registry serves: only the members TeltaDex calls, built on Windows Forms.
// This file: popups, shown in a ToolStripDropDown that hosts the popup's child control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WinControl = System.Windows.Forms.Control;

namespace Elegant.Ui {
    public enum PopupPlacementMode { Bottom, BottomLeft, TopCenter }

    public class Popup : Component, ISupportInitialize {
        readonly ToolStripDropDown _dropDown = new ToolStripDropDown { Padding = Padding.Empty };
        ToolStripControlHost _host;
        WinControl _child;
        DateTime _closedAt;

        public Popup() {
            GC.SuppressFinalize(_dropDown);
            _dropDown.Closed += (sender, e) => {
                _closedAt = DateTime.UtcNow;
                Closed?.Invoke(this, EventArgs.Empty);
            };
        }

        public PopupPlacementMode PlacementMode { get; set; }
        // Used as the popup's minimum width.
        public Size Size { get; set; }
        internal event EventHandler Closed;
        internal bool JustClosed => (DateTime.UtcNow - _closedAt).TotalMilliseconds < 300;

        public WinControl Child {
            get => _child;
            set {
                _child = value;
                _dropDown.Items.Clear();
                _host = null;
                if (value == null) return;
                _host = new ToolStripControlHost(value) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false };
                // Mono's host disposes its control when finalized, off the UI thread, which crashes at exit.
                GC.SuppressFinalize(_host);
                _dropDown.Items.Add(_host);
            }
        }

        internal virtual void Arrange(int minimumWidth) { }

        internal void Show(WinControl owner) {
            if (_child == null) return;
            _dropDown.Font = owner.Font;
            Arrange(Math.Max(owner.Width, Size.Width));
            _host.Size = _child.Size;
            var location = PlacementMode == PopupPlacementMode.TopCenter
                ? new Point((owner.Width - _child.Width) / 2, 0)
                : new Point(0, owner.Height);
            _dropDown.Show(owner, location);
            _child.Location = Point.Empty;
        }

        internal void Hide() => _dropDown.Close();

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        protected override void Dispose(bool disposing) {
            if (disposing) _dropDown.Dispose();
            base.Dispose(disposing);
        }
    }

    // A popup listing its Items top to bottom; clicking a button item closes it.
    public class PopupMenu : Popup {
        public PopupMenu() {
            Child = new Panel { BackColor = SystemColors.Window, BorderStyle = BorderStyle.FixedSingle };
            Items.Added += item => {
                Child.Controls.Add(item);
                if (!(item is Button button)) return;
                button.Flat = true;
                button.TextAlign = ContentAlignment.MiddleLeft;
                button.Click += ItemClick;
            };
            Items.Removed += item => {
                Child.Controls.Remove(item);
                if (item is Button button) button.Click -= ItemClick;
            };
        }

        public ListWithEvents<WinControl> Items { get; } = new ListWithEvents<WinControl>();

        void ItemClick(object sender, EventArgs e) => Hide();

        // Buttons take one full-width row each; other children (a gallery's grid) keep their size.
        internal override void Arrange(int minimumWidth) {
            int width = minimumWidth - 2, y = 0;
            foreach (WinControl c in Child.Controls) width = Math.Max(width, c is Button ? c.GetPreferredSize(Size.Empty).Width : c.Width);
            foreach (WinControl c in Child.Controls) {
                int height = c is Button ? 24 : c.Height;
                c.SetBounds(0, y, c is Button ? width : c.Width, height);
                y += height;
            }
            Child.ClientSize = new Size(width, Math.Max(y, 4));
        }
    }
}
