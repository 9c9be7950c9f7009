/*
 * Shows one page of a PDF file at a time in a PagePreview control, with a page-number box,
 * previous and next buttons, and zoom buttons. PdfPageInformer opens the file with iTextSharp,
 * measures page 1 at once and the other pages on a background thread, and shares its size array
 * under a lock. Previewer gets an informer from its owner and, when it becomes visible, picks the
 * start page from the selected grid row. On each page change it asks the informer for page sizes
 * to decide whether the preview needs resizing or only recording the new page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elegant.Ui;
using iTextSharp.text;
using iTextSharp.text.pdf;
using TeltaDex.Properties;
using PdfSharp.Drawing;
using PdfSharp.Forms;
using PocketNerd.Windows.Forms;
using Control = System.Windows.Forms.Control;
using Label = System.Windows.Forms.Label;
using TextBox = PocketNerd.Windows.Forms.TextBox;

namespace TeltaDex
{
    internal class PdfPageInformer
    {
        /// <summary>
        /// Added to only by the worker thread, keyed by file path, after every page has been
        /// measured and the reader closed.
        /// </summary>
        public readonly static Dictionary<string, PdfPageInformer> Cache = new Dictionary<string, PdfPageInformer>();
        private readonly PdfReader _reader;
        /// <summary>
        /// One slot per page at index page number minus 1, null until measured; the array itself is
        /// the lock shared with the worker.
        /// </summary>
        private iTextSharp.text.Rectangle[] _pageSizes;
        public string Path { get; private set; }
        public bool IsValid { get { return _reader != null; } }

        public PdfPageInformer(string path)
        {
            Path = path;
            // Any exception while opening leaves _reader null, so IsValid is false and Initialize
            // never runs.
            try
            {
                _reader = new PdfReader(new RandomAccessFileOrArray(path), null);
            }
            catch
            {
                _reader = null;
                return;
            }
            Initialize();
        }

        public int NumberOfPages { get; private set; }

        /// <summary>
        /// pageNo is 1-based. An entry the worker thread has not reached yet is measured here, under
        /// the lock the worker takes for each page.
        /// </summary>
        public iTextSharp.text.Rectangle GetPageRectangle(int pageNo)
        {
            lock (_pageSizes)
                return _pageSizes[pageNo - 1] ?? (_pageSizes[pageNo - 1] = SharpHelper.GetActualPageSize(_reader, pageNo));
        }

        private void GetPageSizes()
        {
            // Starts at index 1 because Initialize already measured page 1 synchronously; taking
            // the lock per page lets GetPageRectangle run between pages.
            for (int i = 1; i < _pageSizes.Length; i++)
            {
                lock (_pageSizes)
                    _pageSizes[i] = SharpHelper.GetActualPageSize(_reader, i + 1);
            }
            _reader.Close();
            Cache.Add(Path, this);
        }

        private void Initialize()
        {
            NumberOfPages = _reader.NumberOfPages;
            _pageSizes = new iTextSharp.text.Rectangle[NumberOfPages];
            // Page 1 is measured before the thread starts, so the first page can be shown without
            // waiting.
            _pageSizes[0] = SharpHelper.GetActualPageSize(_reader, 1);
            var thread = new System.Threading.Thread(GetPageSizes);
            thread.Start();
        }
    }

    internal class Previewer : UserControl
    {
        private PdfPageInformer _pageInformer;
        private PagePreview.RenderEvent _renderEvent;
        private IContainer components;
        private TransparentPanel NavigatePanel;
        private VistaStyleNextButton NextPage;
        private VistaStylePreviousButton PreviousPage;
        private TextBox PageNoBox;
        private Label NumberOfPagesLabel;
        private VistaStyleZoomInButton ZoomIn;
        private VistaStyleZoomOutButton ZoomOut;
        private PdfSharp.Forms.PagePreview PageViewer;
        private VistaStyleFitToScreenButton FitToScreen;
        /// <summary>
        /// True while OnVisibleChanged writes PageNoBox, so PageNoBoxTextChanged ignores these
        /// writes instead of validating them.
        /// </summary>
        private bool _pageNoBoxInitializing = true;
        private int _currentPageNo = 1;
        public int CurrentPageNo { get { return _currentPageNo; } }

        private int PageNo
        {
            get
            {
                int pageNo;
                // Empty or non-numeric text gives 0, which every range check rejects because pages
                // start at 1.
                return int.TryParse(PageNoBox.Text, out pageNo) ? pageNo : 0;
            }
        }

        public PdfPageInformer PageInformer
        {
            get
            {
                return _pageInformer;
            }
            set
            {
                _pageInformer = value;
            }
        }

        private int NumberOfPages
        {
            get
            {
                return _pageInformer.NumberOfPages;
            }
        }

        public PagePreview.RenderEvent RenderEvent
        {
            get { return _renderEvent; }
            set
            {
                PageViewer.SetRenderEvent(value);
                _renderEvent = value;
            }
        }

        public Previewer()
        {
            InitializeComponent();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (DesignMode)
                return;
            if (!Visible)
                return;

            _pageNoBoxInitializing = true;

            PageViewer.Zoom = Zoom.FullPage;
            if (_pageInformer != null && _pageInformer.IsValid)
            {
                // D4 pads the count, so 12 pages shows as /0012.
                NumberOfPagesLabel.Text = String.Format("/{0:D4}", _pageInformer.NumberOfPages);

                int startPageNo = 1;
                // When the grid's Start column is visible, the Start value of the selected row is
                // the first page shown; out-of-range values fall back to 1, so Start 9 in a 5-page
                // file shows page 1.
                if (Global.CurrentPage.IsColumnVisible(Global.Grid.Start))
                {
                    startPageNo = int.Parse(Global.Grid.Start.GetValueAt(Global.Grid.SingleSelectedRowId).ToString());
                }
                if (startPageNo < 1 || startPageNo > _pageInformer.NumberOfPages)
                {
                    startPageNo = 1;
                }
                PageNoBox.Text = startPageNo.ToString();

                PageNoBox.Enabled = true;
                // Limits typing to as many digits as the page count has, for example 2 for 12
                // pages.
                PageNoBox.MaxLength = NumberOfPages.ToString().Length;
                _currentPageNo = startPageNo;
            }
            else
            {
                NumberOfPagesLabel.Text = String.Format("/{0:D4}", 0);
                PageNoBox.Text = Resources.Previewer_Zero;
                PageNoBox.Enabled = false;
            }
            UpdatePreviewer();

            _pageNoBoxInitializing = false;

        }

        private void PreviousPageClick(object sender, EventArgs e)
        {
            // Setting Text raises TextChanged, which also validates and refreshes the preview.
            PageNoBox.Text = (PageNo - 1).ToString();
            UpdatePreviewer();
        }

        private void NextPageClick(object sender, EventArgs e)
        {
            PageNoBox.Text = (PageNo + 1).ToString();
            UpdatePreviewer();
        }

        private void PageNoBoxTextChanged(object sender, EventArgs e)
        {
            if (_pageNoBoxInitializing)
                return;

            if (!IsValidPageNo(PageNoBox.Text))
            {
                // Bad input shows a balloon with the typed text and the file name, and
                // UpdatePreviewer still runs, which disables both page buttons and skips
                // rendering.
                PageNoBox.ShowBalloon(String.Format(Resources.BadPageNo, PageNoBox.Text, System.IO.Path.GetFileName(_pageInformer.Path)));
            }
            UpdatePreviewer();
        }

        private static void PageNoBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            char keyChar = e.KeyChar;
            // Lets through digits, backspace and any key pressed with Ctrl or Alt held; every
            // other key is swallowed.
            if (!Char.IsDigit(keyChar) && keyChar != '\b' && (Control.ModifierKeys & (Keys.Control | Keys.Alt)) == 0)
            {
                e.Handled = true;
            }
        }

        private void ZoomInClick(object sender, EventArgs e)
        {
            PageViewer.ZoomPercent = GetNewZoom(PageViewer.ZoomPercent, true);
            UpdateZoomButtons();
        }

        private void ZoomOutClick(object sender, EventArgs e)
        {
            PageViewer.ZoomPercent = GetNewZoom(PageViewer.ZoomPercent, false);
            UpdateZoomButtons();
        }

        private void FitToScreenClick(object sender, EventArgs e)
        {
            PageViewer.Zoom = Zoom.FullPage;
        }

        /// <summary>
        /// Steps to the neighbouring preset in zooms and clamps at 10 and 800. A value between
        /// presets moves to the nearest preset in the chosen direction: 105 goes to 120 when
        /// zooming in and to 100 when zooming out.
        /// </summary>
        private static int GetNewZoom(int currentZoom, bool larger)
        {
            int[] zooms = { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 120, 140, 160, 180, 200, 250, 300, 350, 400, 450, 500, 600, 700, 800 };

            if (currentZoom <= 10 && !larger)
                return 10;
            if (currentZoom >= 800 && larger)
                return 800;
            if (larger)
            {
                for (int i = 0; i < zooms.Length; i++)
                {
                    if (currentZoom < zooms[i])
                        return zooms[i];
                }
            }
            else
            {
                for (int i = zooms.Length - 1; i >= 0; i--)
                {
                    if (currentZoom > zooms[i])
                        return zooms[i];
                }
            }
            return 100;
        }

        public void UpdatePreviewer()
        {
            // Does nothing while hidden, which is why OnVisibleChanged calls it once the control
            // is shown.
            if (!Visible)
                return;

            var correctPageNo = PageNo >= 1 && PageNo <= NumberOfPages;
            PreviousPage.Enabled = correctPageNo && PageNo > 1;
            NextPage.Enabled = correctPageNo && PageNo < NumberOfPages;

            if (correctPageNo)
            {
                RenderIthPage(PageNo);
            }
            UpdateZoomButtons();
        }

        /// <summary>
        /// Compares the requested page with the page last rendered. If both have the same width and
        /// height, it only records the new number and returns without touching PageViewer. A
        /// different size, such as 595x842 against 842x595 points, sets PageViewer.PageSize, resets
        /// Zoom to OriginalSize and then to FullPage, and invalidates the view.
        /// </summary>
        private void RenderIthPage(int i)
        {
            var pageSize = _pageInformer.GetPageRectangle(i);
            if (_currentPageNo != i)
            {
                var currentPageSize = _pageInformer.GetPageRectangle(_currentPageNo);
                if (currentPageSize.Width == pageSize.Width && currentPageSize.Height == pageSize.Height)
                {
                    _currentPageNo = i;
                    return;
                }
            }

            var pSize = new XSize(pageSize.Width, pageSize.Height);
            if (pSize != PageViewer.PageSize)
            {
                PageViewer.PageSize = pSize;
                PageViewer.Zoom = Zoom.OriginalSize;
                PageViewer.Zoom = Zoom.FullPage;
            }
            PageViewer.Invalidate();

            _currentPageNo = i;
        }

        private bool IsValidPageNo(string text)
        {
            if (!Helper.IsNumeric(text))
            {
                return false;
            }
            // Parsed only after Helper.IsNumeric accepts the text.
            var no = int.Parse(text);
            return no >= 1 && no <= NumberOfPages;
        }

        private void UpdateZoomButtons()
        {
            // The bounds match the ends of the GetNewZoom table.
            ZoomIn.Enabled = PageViewer.ZoomPercent < 800;
            ZoomOut.Enabled = PageViewer.ZoomPercent > 10;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls, places the navigation controls in NavigatePanel above
        /// PageViewer, and wires up the click, TextChanged and KeyPress handlers.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Previewer));
            PageViewer = new PdfSharp.Forms.PagePreview();
            NavigatePanel = new TransparentPanel();
            FitToScreen = new VistaStyleFitToScreenButton();
            ZoomOut = new VistaStyleZoomOutButton();
            ZoomIn = new VistaStyleZoomInButton();
            NumberOfPagesLabel = new Label();
            PreviousPage = new VistaStylePreviousButton();
            NextPage = new VistaStyleNextButton();
            PageNoBox = new TextBox(components);

            NavigatePanel.SuspendLayout();
            SuspendLayout();
            // 
            // PageViewer
            // 
            PageViewer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            PageViewer.BorderStyle = BorderStyle.None;
            PageViewer.DesktopColor = System.Drawing.Color.LightSkyBlue;
            PageViewer.Location = new System.Drawing.Point(0, 34);
            PageViewer.Name = "PageViewer";
            PageViewer.PageColor = System.Drawing.Color.White;
            PageViewer.Size = new System.Drawing.Size(820, 483);
            PageViewer.TabIndex = 3;
            PageViewer.Zoom = PdfSharp.Forms.Zoom.FullPage;
            PageViewer.ZoomPercent = 40;
            // 
            // NavigatePanel
            // 
            NavigatePanel.Anchor = AnchorStyles.Top;
            NavigatePanel.BackColor = System.Drawing.Color.Transparent;
            NavigatePanel.Controls.Add(FitToScreen);
            NavigatePanel.Controls.Add(ZoomOut);
            NavigatePanel.Controls.Add(ZoomIn);
            NavigatePanel.Controls.Add(NumberOfPagesLabel);
            NavigatePanel.Controls.Add(PreviousPage);
            NavigatePanel.Controls.Add(NextPage);
            NavigatePanel.Controls.Add(PageNoBox);
            NavigatePanel.Location = new System.Drawing.Point(218, 0);
            NavigatePanel.Name = "NavigatePanel";
            NavigatePanel.Size = new System.Drawing.Size(387, 33);
            NavigatePanel.TabIndex = 2;
            // 
            // FitToScreen
            // 
            FitToScreen.Id = "f4510140-cf62-4265-a77b-425a383de147";
            FitToScreen.Location = new System.Drawing.Point(329, 5);
            FitToScreen.Name = "FitToScreen";
            FitToScreen.Size = new System.Drawing.Size(26, 25);
            FitToScreen.TabIndex = 7;
            FitToScreen.Click += FitToScreenClick;
            // 
            // ZoomOut
            // 
            ZoomOut.Id = "67163497-d0d1-4967-ab86-316476332b07";
            ZoomOut.Location = new System.Drawing.Point(297, 5);
            ZoomOut.Name = "ZoomOut";
            ZoomOut.Size = new System.Drawing.Size(26, 25);
            ZoomOut.TabIndex = 6;
            ZoomOut.Click += ZoomOutClick;
            // 
            // ZoomIn
            // 
            ZoomIn.Id = "34014154-01cf-4b8e-a549-db5d085ec905";
            ZoomIn.Location = new System.Drawing.Point(265, 5);
            ZoomIn.Name = "ZoomIn";
            ZoomIn.Size = new System.Drawing.Size(26, 25);
            ZoomIn.TabIndex = 5;
            ZoomIn.Click += ZoomInClick;
            // 
            // NumberOfPagesLabel
            // 
            NumberOfPagesLabel.Anchor = AnchorStyles.Top;
            NumberOfPagesLabel.AutoSize = true;
            NumberOfPagesLabel.Location = new System.Drawing.Point(154, 10);
            NumberOfPagesLabel.Name = "NumberOfPagesLabel";
            NumberOfPagesLabel.Size = new System.Drawing.Size(36, 13);
            NumberOfPagesLabel.TabIndex = 3;
            NumberOfPagesLabel.Text = Resources.Previewer_NumberOfPagesTemplate;
            // 
            // PreviousPage
            // 
            PreviousPage.Anchor = AnchorStyles.Top;
            PreviousPage.Id = "80b53f41-e720-43c3-b361-b3392600b926";
            PreviousPage.Location = new System.Drawing.Point(32, 5);
            PreviousPage.Name = "PreviousPage";
            PreviousPage.Size = new System.Drawing.Size(59, 24);
            PreviousPage.TabIndex = 1;
            PreviousPage.Click += PreviousPageClick;
            // 
            // NextPage
            // 
            NextPage.Anchor = AnchorStyles.Top;
            NextPage.Id = "9e065b8a-73a0-4729-b255-bff23e269cbe";
            NextPage.Location = new System.Drawing.Point(201, 5);
            NextPage.Name = "NextPage";
            NextPage.Size = new System.Drawing.Size(59, 24);
            NextPage.TabIndex = 0;
            NextPage.Click += NextPageClick;
            // 
            // PageNoBox
            // 
            PageNoBox.Anchor = AnchorStyles.Top;
            PageNoBox.Location = new System.Drawing.Point(109, 7);
            PageNoBox.Name = "PageNoBox";
            PageNoBox.Size = new System.Drawing.Size(38, 20);
            PageNoBox.TabIndex = 2;
            PageNoBox.TextAlign = HorizontalAlignment.Center;
            PageNoBox.TextChanged += PageNoBoxTextChanged;
            PageNoBox.KeyPress += PageNoBoxKeyPress;
            // 
            // Previewer
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;
            BackColor = System.Drawing.Color.LightSkyBlue;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(PageViewer);
            Controls.Add(NavigatePanel);
            Name = "Previewer";
            Size = new System.Drawing.Size(823, 520);

            NavigatePanel.ResumeLayout(false);
            NavigatePanel.PerformLayout();
            ResumeLayout(false);
        }
    }
}
