// Stand-in for the Elegant.Ui ribbon control library, which no package registry serves: only the members TeltaDex calls, built on Windows Forms.
// This file: the common base control, screen tips, commands, images, the event list and small helpers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WinControl = System.Windows.Forms.Control;

namespace Elegant.Ui {
    public class Control : WinControl, ISupportInitialize {
        ScreenTip _screenTip;

        public static bool IsInDesignMode => LicenseManager.UsageMode == LicenseUsageMode.Designtime;
        public string Id { get; set; }
        public string InformativenessFixedLevel { get; set; }
        public string InformativenessMinimumLevel { get; set; }
        public string InformativenessMaximumLevel { get; set; }
        public ScreenTip ScreenTip => _screenTip ?? (_screenTip = new ScreenTip(this));

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    // Shown as an ordinary tooltip: the caption on the first line, the text under it.
    public class ScreenTip {
        internal static readonly ToolTip Shared = new ToolTip();
        readonly WinControl _owner;
        string _caption, _text;

        internal ScreenTip(WinControl owner) { _owner = owner; }

        public string Caption { get => _caption; set { _caption = value; Apply(); } }
        public string Text { get => _text; set { _text = value; Apply(); } }

        void Apply() {
            var tip = string.IsNullOrEmpty(_caption) ? _text : string.IsNullOrEmpty(_text) ? _caption : _caption + "\n" + _text;
            Shared.SetToolTip(_owner, tip);
            foreach (WinControl child in _owner.Controls) Shared.SetToolTip(child, tip);
        }
    }

    public class ListWithEvents<T> : Collection<T> {
        internal event Action<T> Added, Removed;

        public void AddRange(IEnumerable<T> items) { foreach (var item in items) Add(item); }

        public T[] ToArray() {
            var array = new T[Count];
            CopyTo(array, 0);
            return array;
        }

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Added?.Invoke(item); }

        protected override void SetItem(int index, T item) {
            var old = this[index];
            base.SetItem(index, item);
            Removed?.Invoke(old);
            Added?.Invoke(item);
        }

        protected override void RemoveItem(int index) {
            var old = this[index];
            base.RemoveItem(index);
            Removed?.Invoke(old);
        }

        protected override void ClearItems() {
            var old = ToArray();
            base.ClearItems();
            foreach (var item in old) Removed?.Invoke(item);
        }
    }

    // A named action: buttons whose CommandName names it raise Executed when clicked and follow its Enabled.
    public class Command {
        static readonly Dictionary<string, Command> All = new Dictionary<string, Command>();
        bool _enabled = true;

        public Command(string name) {
            Name = name;
            All[name] = this;
        }

        public string Name { get; }
        public event EventHandler Executed;
        internal event EventHandler EnabledChanged;

        public bool Enabled {
            get => _enabled;
            set {
                if (_enabled == value) return;
                _enabled = value;
                EnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal static Command Find(string name) => name != null && All.TryGetValue(name, out var command) ? command : null;
        internal void Execute(object sender) => Executed?.Invoke(sender, EventArgs.Empty);
    }

    public class ControlImage {
        public ControlImage(string state, Image image) {
            State = state;
            Image = image;
        }

        internal string State { get; }
        internal Image Image { get; }
    }

    public class ControlImages {
        public ListWithEvents<ControlImage> Images { get; } = new ListWithEvents<ControlImage>();

        internal Image Normal {
            get {
                foreach (var image in Images) if (image.State == "Normal" && image.Image != null) return image.Image;
                return Images.Count > 0 ? Images[0].Image : null;
            }
        }
    }

    public static class ContentScale {
        public static int ScaleHeight(int height) => height;
    }

    public static class WinApi {
        public static void SetFocus(IntPtr handle) => WinControl.FromHandle(handle)?.Focus();
    }

    static class Draw {
        internal static TextFormatFlags Flags(ContentAlignment alignment) {
            int a = (int)alignment;
            var flags = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
            flags |= (a & 0x444) != 0 ? TextFormatFlags.Right : (a & 0x222) != 0 ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left;
            flags |= (a & 0x700) != 0 ? TextFormatFlags.Bottom : (a & 0x70) != 0 ? TextFormatFlags.VerticalCenter : TextFormatFlags.Top;
            return flags;
        }

        // The image's rectangle centred in box, shrunk (never enlarged) to fit.
        internal static Rectangle Fit(Size image, Rectangle box) {
            if (image.Width <= 0 || image.Height <= 0) return Rectangle.Empty;
            float scale = Math.Min(1f, Math.Min((float)box.Width / image.Width, (float)box.Height / image.Height));
            int w = (int)(image.Width * scale), h = (int)(image.Height * scale);
            return new Rectangle(box.X + (box.Width - w) / 2, box.Y + (box.Height - h) / 2, w, h);
        }
    }
}
