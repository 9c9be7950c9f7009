// Stand-in for PJLControls' ColorPanel, which no package registry serves: only what TeltaDex calls, built on Windows Forms.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PJLControls
{
    public delegate void ColorChangedEventHandler(object sender, ColorChangedEventArgs e);

    public class ColorChangedEventArgs : EventArgs { }

    public enum ColorSortOrder { Unsorted, Spectrum }

    // A panel of swatches of the named colours; hovering or clicking one raises HoveredColorChanged or SelectedColorChanged.
    public class ColorPanel : Panel
    {
        private Size _wellSize = new Size(16, 16);
        private ColorSortOrder _sortOrder;
        private Color[] _colors;

        public ColorPanel()
        {
            DoubleBuffered = true;
            AutoScroll = true;
            ResizeRedraw = true;
            SortColors();
        }

        public event ColorChangedEventHandler SelectedColorChanged;
        public event ColorChangedEventHandler HoveredColorChanged;

        public Color SelectedColor { get; private set; } = Color.Empty;
        public Color HoveredColor { get; private set; } = Color.Empty;

        public Size ColorWellSize
        {
            get { return _wellSize; }
            set { _wellSize = value; UpdateScrollSize(); Invalidate(); }
        }

        public ColorSortOrder ColorSortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; SortColors(); Invalidate(); }
        }

        public void ResetSelectedColor()
        {
            SelectedColor = Color.Empty;
            Invalidate();
        }

        private void SortColors()
        {
            var colors = Enum.GetValues(typeof(KnownColor)).Cast<KnownColor>().Select(Color.FromKnownColor)
                .Where(c => !c.IsSystemColor && c.A == 255);
            if (_sortOrder == ColorSortOrder.Spectrum)
                colors = colors.OrderBy(c => c.GetSaturation() == 0 ? -1 : c.GetHue()).ThenBy(c => c.GetSaturation()).ThenBy(c => c.GetBrightness());
            _colors = colors.ToArray();
        }

        private int Columns { get { return Math.Max(1, ClientSize.Width / _wellSize.Width); } }

        private Rectangle WellBounds(int index)
        {
            return new Rectangle(index % Columns * _wellSize.Width + AutoScrollPosition.X,
                index / Columns * _wellSize.Height + AutoScrollPosition.Y, _wellSize.Width, _wellSize.Height);
        }

        private Color ColorAt(Point p)
        {
            for (int i = 0; i < _colors.Length; i++)
                if (WellBounds(i).Contains(p)) return _colors[i];
            return Color.Empty;
        }

        private void UpdateScrollSize()
        {
            AutoScrollMinSize = new Size(0, (_colors.Length + Columns - 1) / Columns * _wellSize.Height);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollSize();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int i = 0; i < _colors.Length; i++)
            {
                var well = WellBounds(i);
                if (!well.IntersectsWith(e.ClipRectangle)) continue;
                well.Inflate(-2, -2);
                using (var brush = new SolidBrush(_colors[i])) e.Graphics.FillRectangle(brush, well);
                var marked = _colors[i] == SelectedColor || _colors[i] == HoveredColor;
                using (var pen = new Pen(marked ? SystemColors.Highlight : Color.Gray, marked ? 2 : 1)) e.Graphics.DrawRectangle(pen, well);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            SetHoveredColor(ColorAt(e.Location));
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            SetHoveredColor(Color.Empty);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            var color = ColorAt(e.Location);
            if (!color.IsEmpty && color != SelectedColor)
            {
                SelectedColor = color;
                Invalidate();
                SelectedColorChanged?.Invoke(this, new ColorChangedEventArgs());
            }
            base.OnMouseClick(e);
        }

        private void SetHoveredColor(Color color)
        {
            if (color == HoveredColor) return;
            HoveredColor = color;
            Invalidate();
            HoveredColorChanged?.Invoke(this, new ColorChangedEventArgs());
        }
    }
}
