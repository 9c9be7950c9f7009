// Stand-in for the Elegant.Ui ribbon control library, which no package registry serves: only the members TeltaDex calls, built on Windows Forms.
// This file: labelled editors (text box, numeric up-down, combo box), labels and separators.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WinControl = System.Windows.Forms.Control;

namespace Elegant.Ui {
    // A Windows Forms editor with LabelText drawn in a label area to its left.
    public abstract class LabeledEditor : Control {
        internal readonly WinControl Editor;
        readonly int _reserve;
        string _labelText, _labelAreaWidthTemplate;

        internal LabeledEditor(WinControl editor, int reserve) {
            Editor = editor;
            _reserve = reserve;
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
            Controls.Add(editor);
            editor.TextChanged += (sender, e) => OnTextChanged(e);
            editor.KeyPress += (sender, e) => OnKeyPress(e);
        }

        public string LabelText { get => _labelText; set { _labelText = value; PerformLayout(); Invalidate(); } }
        public string LabelAreaWidthTemplate { get => _labelAreaWidthTemplate; set { _labelAreaWidthTemplate = value; PerformLayout(); Invalidate(); } }
        // The editor's minimum width; a wider control gives the editor the rest.
        public int TextEditorWidth { get; set; }

        public override string Text {
            get => Editor == null ? base.Text : Editor.Text;
            set { if (Editor == null) base.Text = value; else Editor.Text = value; }
        }

        protected override Size DefaultSize => new Size(150, 24);

        int Measure(string text) => string.IsNullOrEmpty(text) ? 0 : TextRenderer.MeasureText(text, Font).Width + 4;

        // As wide as the template (or the label text), but leaving the editor its TextEditorWidth when it can.
        int LabelWidth {
            get {
                int text = Measure(_labelText), wanted = Math.Max(text, Measure(_labelAreaWidthTemplate));
                return text == 0 ? 0 : Math.Min(wanted, Math.Max(Width - _reserve - TextEditorWidth, Math.Min(text, Width / 2)));
            }
        }

        internal int MinimumWidth => (Measure(_labelText) == 0 ? 0 : Math.Max(Measure(_labelText), Measure(_labelAreaWidthTemplate))) + TextEditorWidth + _reserve;

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            int x = LabelWidth;
            bool fill = Editor is System.Windows.Forms.TextBox box && box.Multiline;
            Editor.SetBounds(x, fill ? 0 : Math.Max(0, (Height - Editor.Height) / 2), Math.Max(10, Width - x - _reserve), fill ? Height : Editor.Height);
        }

        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            if (string.IsNullOrEmpty(_labelText)) return;
            var flags = TextFormatFlags.Left | TextFormatFlags.EndEllipsis | (Height > 30 ? TextFormatFlags.Top : TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(e.Graphics, _labelText, Font, new Rectangle(0, Height > 30 ? 3 : 0, LabelWidth, Height), Enabled ? ForeColor : SystemColors.GrayText, flags);
        }
    }

    public class TextBox : LabeledEditor {
        readonly System.Windows.Forms.TextBox _box;
        readonly System.Windows.Forms.Label _banner = new System.Windows.Forms.Label { ForeColor = SystemColors.GrayText, TextAlign = ContentAlignment.MiddleLeft, Visible = false };

        public TextBox() : this(new System.Windows.Forms.TextBox()) { }

        TextBox(System.Windows.Forms.TextBox box) : base(box, 0) {
            _box = box;
            Controls.Add(_banner);
            _banner.BringToFront();
            _banner.Click += (sender, e) => _box.Focus();
            _box.GotFocus += (sender, e) => UpdateBanner();
            _box.LostFocus += (sender, e) => UpdateBanner();
            _box.TextChanged += (sender, e) => UpdateBanner();
        }

        // Grey hint shown in the empty editor.
        public string BannerText { get => _banner.Text; set { _banner.Text = value; UpdateBanner(); } }
        public bool ReadOnly { get => _box.ReadOnly; set { _box.ReadOnly = value; UpdateBanner(); } }
        public bool UseSystemPasswordChar { get => _box.UseSystemPasswordChar; set => _box.UseSystemPasswordChar = value; }

        public bool Multiline {
            get => _box.Multiline;
            set {
                _box.Multiline = value;
                _box.ScrollBars = value ? ScrollBars.Vertical : ScrollBars.None;
                PerformLayout();
            }
        }

        void UpdateBanner() {
            _banner.BackColor = Enabled && !_box.ReadOnly ? SystemColors.Window : SystemColors.Control;
            _banner.Visible = !string.IsNullOrEmpty(_banner.Text) && _box.TextLength == 0 && !_box.Focused;
        }

        protected override void OnEnabledChanged(EventArgs e) { UpdateBanner(); base.OnEnabledChanged(e); }

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            _banner.SetBounds(Editor.Left + 3, Editor.Top + 2, Math.Max(0, Editor.Width - 6), Math.Min(Editor.Height - 4, Font.Height + 2));
        }
    }

    public class NumericUpDown : LabeledEditor {
        readonly System.Windows.Forms.NumericUpDown _number;

        public NumericUpDown() : this(new System.Windows.Forms.NumericUpDown()) { }
        NumericUpDown(System.Windows.Forms.NumericUpDown number) : base(number, 0) { _number = number; }

        public int DecimalPlaces { get => _number.DecimalPlaces; set => _number.DecimalPlaces = value; }
        public decimal Increment { get => _number.Increment; set => _number.Increment = value; }
        public decimal Maximum { get => _number.Maximum; set => _number.Maximum = value; }
        public decimal Minimum { get => _number.Minimum; set => _number.Minimum = value; }
        public decimal Value { get => _number.Value; set => _number.Value = value; }
        public event EventHandler ValueChanged { add => _number.ValueChanged += value; remove => _number.ValueChanged -= value; }
    }

    public class ComboBoxItemCollection : ListWithEvents<object> { }

    public class DrawComboBoxItemEventArgs : EventArgs {
        internal DrawComboBoxItemEventArgs(Graphics graphics, Rectangle bounds, int index, bool selected) {
            Graphics = graphics;
            BoundsRelativeToPopup = bounds;
            ItemIndex = index;
            IsSelected = selected;
        }

        public Graphics Graphics { get; }
        public Rectangle BoundsRelativeToPopup { get; }
        public int ItemIndex { get; }
        public bool IsSelected { get; }
        public Color TextColor => IsSelected ? SystemColors.HighlightText : SystemColors.WindowText;
        public void PaintSelectedBackground() => Graphics.FillRectangle(SystemBrushes.Highlight, BoundsRelativeToPopup);
        public void PaintNormalBackground() => Graphics.FillRectangle(SystemBrushes.Window, BoundsRelativeToPopup);
    }

    // A text editor with an arrow button (a DropDown child) whose popup lists the items, one control per item.
    public class ComboBox : LabeledEditor {
        const int ArrowButtonWidth = 16;
        readonly System.Windows.Forms.TextBox _box;
        readonly DropDown _arrow = new DropDown();
        readonly Popup _popup = new Popup();
        object _dataSource;
        int _selectedIndex = -1, _highlighted = -1, _itemHeight;
        bool _itemsChanged = true, _settingText;

        public ComboBox() : this(new System.Windows.Forms.TextBox()) { }

        ComboBox(System.Windows.Forms.TextBox box) : base(box, ArrowButtonWidth) {
            _box = box;
            _arrow.Popup = _popup;
            _arrow.PopupAnchor = this;
            Controls.Add(_arrow);
            Items.Added += item => _itemsChanged = true;
            Items.Removed += item => {
                _itemsChanged = true;
                if (_selectedIndex >= Items.Count) _selectedIndex = -1;
            };
            _arrow.IsPopupOpenChanging += (sender, e) => { if (e.NewIsPopupOpenValue) PreparePopup(); };
            _arrow.IsPopupOpenChanged += (sender, e) => { if (_arrow.IsPopupOpen) OnDropDown(); };
            // Typing text other than the selected item's clears the selection.
            _box.TextChanged += (sender, e) => {
                if (!_settingText && _selectedIndex >= 0 && _box.Text != GetItemText(Items[_selectedIndex])) SelectedIndex = -1;
            };
            _box.MouseDown += (sender, e) => { if (_box.ReadOnly) DroppedDown = !DroppedDown; };
        }

        public event EventHandler SelectedIndexChanged;

        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public System.Windows.Forms.TextBox TextEditor => _box;
        public string CommandName { get; set; }
        public string DisplayMember { get; set; }
        public DrawMode DrawMode { get; set; }
        public int DropDownHeight { get; set; } = 200;
        public int DropDownWidth { get; set; }
        public bool FormattingEnabled { get; set; }
        public bool Sorted { get; set; }
        public string ItemScreentipTextPropertyName { get; set; }
        public bool Editable { get => !_box.ReadOnly; set => _box.ReadOnly = !value; }
        public bool DroppedDown { get => _arrow.IsPopupOpen; set => _arrow.IsPopupOpen = value; }
        public AutoCompleteMode AutoCompleteMode { get => _box.AutoCompleteMode; set => _box.AutoCompleteMode = value; }
        public AutoCompleteSource AutoCompleteSource { get => _box.AutoCompleteSource; set => _box.AutoCompleteSource = value; }
        public AutoCompleteStringCollection AutoCompleteCustomSource { get => _box.AutoCompleteCustomSource; set => _box.AutoCompleteCustomSource = value; }

        public int ItemHeight {
            get => _itemHeight > 0 ? _itemHeight : Font.Height + 6;
            set { _itemHeight = value; _itemsChanged = true; }
        }

        public object DataSource {
            get => _dataSource;
            set {
                _dataSource = value;
                Items.Clear();
                if (value is IEnumerable items) foreach (var item in items) Items.Add(item);
            }
        }

        public int SelectedIndex {
            get => _selectedIndex;
            set {
                if (value < -1 || value >= Items.Count) value = -1;
                if (value == _selectedIndex) return;
                _selectedIndex = value;
                if (value >= 0) {
                    _settingText = true;
                    _box.Text = GetItemText(Items[value]);
                    _settingText = false;
                }
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object SelectedItem { get => _selectedIndex >= 0 ? Items[_selectedIndex] : null; set => SelectedIndex = Items.IndexOf(value); }
        public object SelectedValue { get => SelectedItem; set => SelectedItem = value; }

        public int FindString(string text) => Find(itemText => itemText.StartsWith(text, StringComparison.CurrentCultureIgnoreCase));
        public int FindStringExact(string text) => Find(itemText => string.Equals(itemText, text, StringComparison.CurrentCultureIgnoreCase));

        public void EnsureItemIsVisibleInDropDown(int index) {
            if (_popup.Child is Panel list && index >= 0 && index < list.Controls.Count) list.ScrollControlIntoView(list.Controls[index]);
        }

        protected virtual void OnDropDown() { }

        protected virtual void OnDrawItem(DrawComboBoxItemEventArgs e) => DrawItemDefault(e);

        int Find(Func<string, bool> match) {
            for (int i = 0; i < Items.Count; i++) if (match(GetItemText(Items[i]))) return i;
            return -1;
        }

        string GetItemText(object item) {
            if (item != null && !string.IsNullOrEmpty(DisplayMember)) {
                var property = TypeDescriptor.GetProperties(item)[DisplayMember];
                if (property != null) return Convert.ToString(property.GetValue(item));
            }
            return Convert.ToString(item);
        }

        void DrawItemDefault(DrawComboBoxItemEventArgs e) {
            if (e.IsSelected) e.PaintSelectedBackground();
            else e.PaintNormalBackground();
            TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.ItemIndex]), Font, e.BoundsRelativeToPopup, e.TextColor,
                                  TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }

        internal void PaintItem(Graphics graphics, Rectangle bounds, int index) {
            if (index >= Items.Count) return;
            var args = new DrawComboBoxItemEventArgs(graphics, bounds, index, index == _highlighted);
            if (DrawMode == DrawMode.Normal) DrawItemDefault(args);
            else OnDrawItem(args);
        }

        internal void Highlight(int index) {
            if (index == _highlighted || !(_popup.Child is Panel list)) return;
            if (_highlighted >= 0 && _highlighted < list.Controls.Count) list.Controls[_highlighted].Invalidate();
            _highlighted = index;
            if (index >= 0 && index < list.Controls.Count) list.Controls[index].Invalidate();
        }

        void PreparePopup() {
            int itemHeight = ItemHeight;
            if (_itemsChanged) {
                var list = new Panel { AutoScroll = true, BackColor = SystemColors.Window, BorderStyle = BorderStyle.FixedSingle };
                for (int i = 0; i < Items.Count; i++)
                    list.Controls.Add(new ComboBoxDropDownListItem(this, i) { Bounds = new Rectangle(0, i * itemHeight, 10, itemHeight) });
                var old = _popup.Child;
                _popup.Child = list;
                old?.Dispose();
                _itemsChanged = false;
            }
            var panel = _popup.Child;
            int content = Items.Count * itemHeight, height = Math.Max(itemHeight, Math.Min(DropDownHeight, content));
            panel.Size = new Size(Math.Max(Width, DropDownWidth), height + 2);
            int width = panel.ClientSize.Width - (content > height ? SystemInformation.VerticalScrollBarWidth : 0);
            foreach (WinControl item in panel.Controls) item.Width = width;
            _highlighted = _selectedIndex;
            if (_selectedIndex >= 0) EnsureItemIsVisibleInDropDown(_selectedIndex);
        }

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            _arrow.SetBounds(Width - ArrowButtonWidth, Editor.Top, ArrowButtonWidth, Editor.Height);
        }
    }

    // One row of a combo box's drop-down list; Select() highlights it without taking focus.
    sealed class ComboBoxDropDownListItem : Control {
        readonly ComboBox _owner;
        readonly int _index;

        internal ComboBoxDropDownListItem(ComboBox owner, int index) {
            _owner = owner;
            _index = index;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, false);
        }

        protected override void OnPaint(PaintEventArgs e) => _owner.PaintItem(e.Graphics, ClientRectangle, _index);

        protected override void OnMouseEnter(EventArgs e) {
            _owner.Highlight(_index);
            base.OnMouseEnter(e);
        }

        protected override void OnMouseClick(MouseEventArgs e) {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left) return;
            _owner.SelectedIndex = _index;
            _owner.DroppedDown = false;
        }

        protected override void Select(bool directed, bool forward) => _owner.Highlight(_index);
    }

    public class Label : Control {
        ContentAlignment _textAlignment = ContentAlignment.MiddleLeft;

        public Label() {
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        }

        public ContentAlignment TextAlignment { get => _textAlignment; set { _textAlignment = value; Invalidate(); } }

        public override Size GetPreferredSize(Size proposedSize) => TextRenderer.MeasureText(Text ?? "", Font) + new Size(4, 4);

        protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText, Draw.Flags(_textAlignment));
        }
    }

    // A vertical line between controls of a ribbon group.
    public class Separator : Control {
        public Separator() {
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            int x = Width / 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, x, 2, x, Height - 3);
            e.Graphics.DrawLine(SystemPens.ControlLightLight, x + 1, 2, x + 1, Height - 3);
        }
    }
}
