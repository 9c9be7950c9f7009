// Stand-in for the PagePreview control and Zoom enum of the GDI+ build of PDFsharp (PdfSharp.Forms), which no package registry serves:
// only what TeltaDex calls, built on Windows Forms' Panel and the core build's XGraphics.
// It paints a blank page of PageSize at the chosen zoom and runs the render event on an XGraphics of a page of that size in a throwaway
// PdfDocument (a measuring context would report a zero PageSize), so the caller's drawing code runs; putting that drawing on the screen
// is a renderer's part, which the core build lacks and is not rebuilt here.
using System;
using System.Drawing;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Forms
{
    public enum Zoom { FullPage, OriginalSize }

    public class PagePreview : Panel
    {
        public delegate void RenderEvent(XGraphics gfx);

        private const int PageMargin = 10;
        private float _dpi = 96;
        private RenderEvent _render;
        private XSize _pageSize = new XSize(595, 842);
        private Zoom? _zoom = Forms.Zoom.FullPage;
        private int _zoomPercent = 100;
        private Color _desktopColor = SystemColors.ControlDark;
        private Color _pageColor = Color.White;

        public PagePreview()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            AutoScroll = true;
        }

        public void SetRenderEvent(RenderEvent renderEvent)
        {
            _render = renderEvent;
            Invalidate();
        }

        public XSize PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; UpdateLayout(); }
        }

        // Setting ZoomPercent replaces the Zoom mode with that fixed percentage.
        public Zoom Zoom
        {
            set { _zoom = value; UpdateLayout(); }
        }

        public int ZoomPercent
        {
            get
            {
                switch (_zoom)
                {
                    case Forms.Zoom.OriginalSize: return 100;
                    case Forms.Zoom.FullPage:
                        double fit = Math.Min((ClientSize.Width - 2 * PageMargin) / PointsToPixels(_pageSize.Width, 100),
                            (ClientSize.Height - 2 * PageMargin) / PointsToPixels(_pageSize.Height, 100));
                        return Math.Max(1, (int)(fit * 100));
                    default: return _zoomPercent;
                }
            }
            set { _zoomPercent = value; _zoom = null; UpdateLayout(); }
        }

        public Color DesktopColor
        {
            get { return _desktopColor; }
            set { _desktopColor = value; Invalidate(); }
        }

        public Color PageColor
        {
            get { return _pageColor; }
            set { _pageColor = value; Invalidate(); }
        }

        private double PointsToPixels(double points, int percent)
        {
            return points / 72 * _dpi * percent / 100;
        }

        private Size PagePixels
        {
            get
            {
                int percent = ZoomPercent;
                return new Size((int)PointsToPixels(_pageSize.Width, percent), (int)PointsToPixels(_pageSize.Height, percent));
            }
        }

        private void UpdateLayout()
        {
            var page = PagePixels;
            AutoScrollMinSize = _zoom == Forms.Zoom.FullPage ? Size.Empty : new Size(page.Width + 2 * PageMargin, page.Height + 2 * PageMargin);
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateLayout();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_dpi != e.Graphics.DpiX)
            {
                _dpi = e.Graphics.DpiX;
                UpdateLayout();
            }
            var page = PagePixels;
            var client = ClientSize;
            var bounds = new Rectangle(AutoScrollPosition.X + Math.Max(PageMargin, (client.Width - page.Width) / 2),
                AutoScrollPosition.Y + Math.Max(PageMargin, (client.Height - page.Height) / 2), page.Width, page.Height);
            e.Graphics.Clear(_desktopColor);
            using (var brush = new SolidBrush(_pageColor)) e.Graphics.FillRectangle(brush, bounds);
            e.Graphics.DrawRectangle(Pens.Black, bounds);
            base.OnPaint(e);
            if (_render == null) return;
            using (var document = new PdfDocument())
            {
                var pdfPage = document.AddPage();
                pdfPage.Width = XUnit.FromPoint(_pageSize.Width);
                pdfPage.Height = XUnit.FromPoint(_pageSize.Height);
                using (var gfx = XGraphics.FromPdfPage(pdfPage))
                    _render(gfx);
            }
        }
    }
}
