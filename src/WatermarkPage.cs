/*
 * An abstract ribbon page that collects a watermark's position, rotation, opacity and layer, and
 * drives a PDF preview whose drawing comes from the subclass's RenderPage. NewUpObjects creates
 * the controls, InitializeComponent lays them out, and InstallEventHandlers wires them. Spinner
 * edits and gallery hover or selection changes end in UpdatePreviewer, which redraws only while
 * the preview toggle is pressed and the previewer is visible. WatermarkLayout merges the hovered
 * or selected gallery layout with the current opacity and layer. UpdatePage enables the groups
 * from LayoutGroupEnabled, custom-layout selection and whether the grid has an item to operate on.
 */
namespace TeltaDex {
    using System.Drawing;
    using Elegant.Ui;
    using Drawing = System.Drawing;

    abstract class WatermarkPage : ActionPage<DestinationItem, WatermarkOption> {
        protected RibbonGroup LayoutGroup;
        private NumericUpDown _horizontalPosition, _verticalPosition;
        private Label _horizontalPositionDescription,_verticalPositionDescription;
        private NumericUpDown _rotation;
        private Label _rotationDescription;

        protected RibbonGroup PreviewGroup;
        private ToggleButton _preview;

        protected LayoutGallery LayoutGallery;

        protected RibbonGroup LayerGroup;
        private NumericUpDown _opacityLevel;
        private Label _opacityLevelDescription;
        private RadioButton _overlay;
        private RadioButton _underlay;

        /// <summary>
        /// Read by UpdatePage as the master switch for the layout, layer and preview groups; while
        /// false, all three groups are disabled whatever else is chosen.
        /// </summary>
        protected bool LayoutGroupEnabled;

        public override bool SelectionSensitive { get { return true; } }
        protected abstract void RenderPage(PdfSharp.Drawing.XGraphics gfx);

        /// <summary>
        ///  鍵入的單位是inch，但內部儲存是point。
        /// </summary>
        public SellanexPosition WatermarkPosition {
            get {
                SellanexPosition position;
                position.X = Helper.InchToPoints((float)_horizontalPosition.Value);
                position.Y = Helper.InchToPoints((float)_verticalPosition.Value);
                // Degrees are passed through unconverted; the spinner limits them to -360..360.
                position.Rotation = (float)_rotation.Value;
                return position;
            }
        }
        /// <summary>
        /// The spinner holds a percentage, so the default of 100 gives 1.0 and 50 gives 0.5.
        /// </summary>
        public float WatermarkOpacity { get { return (float)_opacityLevel.Value / 100; } }

        protected bool LayoutSelected { get { return LayoutGallery.SelectedItem != null; } }
        private WatermarkEmbeddingLayer MarkEmbeddingLayer {
            // Both radios share one RadioGroupName and the underlay starts checked, so the default
            // is Underlay.
            get { return _overlay.Checked ? WatermarkEmbeddingLayer.Overlay : WatermarkEmbeddingLayer.Underlay; }
            set {
                _overlay.Checked = value == WatermarkEmbeddingLayer.Overlay;
                _underlay.Checked = value == WatermarkEmbeddingLayer.Underlay;
            }
        }
        protected SellanexLayout WatermarkLayout {
            get {
                // Pushes the current spinner position into the gallery's custom layout first, so
                // choosing the custom item reflects values just typed.
                LayoutGallery.SetupCustomLayout(WatermarkPosition);
                SellanexLayout watermarkLayout;
                // A hovered gallery item wins over the selected one, so hovering previews a layout
                // without selecting it.
                GalleryItem hoveredItem = LayoutGallery.HoveredItem as GalleryItem;
                if (hoveredItem != null) {
                    watermarkLayout = hoveredItem.Data as SellanexLayout;
                } else {
                    watermarkLayout = LayoutGallery.SelectedLayout;
                }
                // SellanexLayout is a reference type (it is used with as), so these writes change
                // the gallery's own layout object on every read.
                watermarkLayout.Opacity = WatermarkOpacity;
                watermarkLayout.EmbeddingLayer = MarkEmbeddingLayer;
                return watermarkLayout;
            }
        }
        /// <summary>
        /// The base tip is appended on a new line only when it is non-empty.
        /// </summary>
        protected override string ActionTip { get { return Properties.Resources.WatermarkPage_ActionTip + (string.IsNullOrEmpty(base.ActionTip) ? "" : ("\r\n" + base.ActionTip)); } }
        public override string ActionName { get { return Properties.Resources.WatermarkPage_ActionName; } }

        protected WatermarkPage() {
            VisibleColumns.Add(Global.Grid.Destination);
        }

        /// <summary>
        /// InitializeComponent configures these instances, so they must exist before it runs.
        /// </summary>
        protected override void NewUpObjects() {
            base.NewUpObjects();
            LayoutGroup = new RibbonGroup();
            _horizontalPosition = new NumericUpDown();
            _verticalPosition = new NumericUpDown();
            _horizontalPositionDescription = new Label();
            _verticalPositionDescription = new Label();
            _rotation = new NumericUpDown();
            _rotationDescription = new Label();

            PreviewGroup = new RibbonGroup();
            _preview = new ToggleButton();

            LayerGroup = new RibbonGroup();
            _opacityLevel = new NumericUpDown();
            _opacityLevelDescription = new Label();
            _overlay = new RadioButton();
            _underlay = new RadioButton();
        }

        /// <summary>
        /// Begin/EndInit and Suspend/ResumeLayout bracket all property setting so the controls
        /// apply values and lay out once at the end. The position spinners step by 0.1 with one
        /// decimal place.
        /// </summary>
        protected override void InitializeComponent() {
            base.InitializeComponent();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            LayoutGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._horizontalPosition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._verticalPosition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._rotation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PreviewGroup)).BeginInit();
            PreviewGroup.SuspendLayout();
            LayerGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._opacityLevel)).BeginInit();
            this.SuspendLayout();

            // LayoutGroup

            LayoutGroup.BackColor = SystemColors.Control;
            LayoutGroup.Controls.Add(this._horizontalPosition);
            LayoutGroup.Controls.Add(this._verticalPosition);
            LayoutGroup.Controls.Add(this._rotation);
            LayoutGroup.Controls.Add(this._horizontalPositionDescription);
            LayoutGroup.Controls.Add(this._verticalPositionDescription);
            LayoutGroup.Controls.Add(this._rotationDescription);
            LayoutGroup.DialogLauncherButtonVisible = false;
            LayoutGroup.Id = "f61e2f70-fa6d-4804-9117-8d32e890ce7a";
            LayoutGroup.Location = new Point(222, 3);
            LayoutGroup.Name = "LayoutGroup";
            LayoutGroup.Size = new Size(342, 94);
            LayoutGroup.TabIndex = 1;
            LayoutGroup.Text = Properties.Resources.WatermarkPage_Layout;

            // LayerGroup

            LayerGroup.BackColor = SystemColors.Control;
            LayerGroup.Controls.Add(this._opacityLevel);
            LayerGroup.Controls.Add(this._overlay);
            LayerGroup.Controls.Add(this._underlay);
            LayerGroup.Controls.Add(this._opacityLevelDescription);
            LayerGroup.DialogLauncherButtonVisible = false;
            LayerGroup.Id = "81435bab-ca12-489a-aa3d-6b2bf3c02fe0";
            LayerGroup.Name = "LayoutGroup";
            LayerGroup.TabIndex = 20;
            LayerGroup.Text = Properties.Resources.WatermarkPage_Layer;

            // _horizontalPosition

            _horizontalPosition.DecimalPlaces = 1;
            _horizontalPosition.Id = "99f71fe5-aaae-4160-affc-bf218700641f";
            _horizontalPosition.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            _horizontalPosition.LabelAreaWidthTemplate = Properties.Resources.WatermarkPage_LabelAreaWidthTemplate;
            _horizontalPosition.LabelText = Properties.Resources.WatermarkPage_Horizontal;
            _horizontalPosition.Location = new Point(25, 10);
            _horizontalPosition.Maximum = new decimal(new int[] { 65536, 0, 0, 0 });
            _horizontalPosition.Minimum = new decimal(new int[] { 65536, 0, 0, -2147483648 });
            _horizontalPosition.Name = "_horizontalPosition";
            _horizontalPosition.ScreenTip.Caption = Properties.Resources.WatermarkPage_HorizontalPosition;
            _horizontalPosition.ScreenTip.Text = Properties.Resources.WatermarkPage_HorizontalPositionTip;
            _horizontalPosition.Size = new Size(106, 24);
            _horizontalPosition.TabIndex = 2;
            _horizontalPosition.TextEditorWidth = 25;

            // _verticalPosition

            _verticalPosition.DecimalPlaces = 1;
            _verticalPosition.Id = "4E22DBDB-B596-4914-85BC-53D249FE78EA";
            _verticalPosition.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            _verticalPosition.LabelAreaWidthTemplate = Properties.Resources.WatermarkPage_LabelAreaWidthTemplate;
            _verticalPosition.LabelText = Properties.Resources.WatermarkPage_Vertical;
            _verticalPosition.Location = new Point(25, 42);
            _verticalPosition.Maximum = new decimal(new int[] { 65536, 0, 0, 0 });
            _verticalPosition.Minimum = new decimal(new int[] { 65536, 0, 0, -2147483648 });
            _verticalPosition.Name = "_verticalPosition";
            _verticalPosition.ScreenTip.Caption = Properties.Resources.WatermarkPage_VerticalPosition;
            _verticalPosition.ScreenTip.Text = Properties.Resources.WatermarkPage_VerticalPositionTip;
            _verticalPosition.Size = new Size(106, 24);
            _verticalPosition.TabIndex = 3;
            _verticalPosition.TextEditorWidth = 25;

            // _horizontalPositionDescription

            _horizontalPositionDescription.Id = "DCA10FA4-726B-4afb-AD78-0732BD69370E";
            _horizontalPositionDescription.Location = new Point(132, 10);
            _horizontalPositionDescription.Name = "_horizontalPositionDescription";
            _horizontalPositionDescription.Size = new Size(10, 24);
            _horizontalPositionDescription.TabIndex = 4;
            _horizontalPositionDescription.Text = Properties.Resources.WatermarkPage_Inch;
            _horizontalPositionDescription.TextAlignment = ContentAlignment.MiddleCenter;

            // _verticalPositionDescription

            _verticalPositionDescription.Id = "78D1A26E-F23E-4cd5-A3A6-941072DCF06E";
            _verticalPositionDescription.Location = new Point(132, 42);
            _verticalPositionDescription.Name = "_horizontalPositionDescription";
            _verticalPositionDescription.Size = new Size(10, 24);
            _verticalPositionDescription.TabIndex = 5;
            _verticalPositionDescription.Text = Properties.Resources.WatermarkPage_Inch;
            _verticalPositionDescription.TextAlignment = ContentAlignment.MiddleCenter;

            // _rotation

            _rotation.Id = "13FC43BC-ED2E-47a7-B036-3337342AB630";
            _rotation.LabelText = Properties.Resources.WatermarkPage_Rotation;
            _rotation.LabelAreaWidthTemplate = Properties.Resources.WatermarkPage_LabelAreaWidthTemplate;
            _rotation.Location = new Point(151, 10);
            _rotation.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            _rotation.Minimum = new decimal(new int[] { 360, 0, 0, -2147483648 });
            _rotation.Name = "_rotation";
            _rotation.ScreenTip.Caption = Properties.Resources.WatermarkPage_Rotation;
            _rotation.ScreenTip.Text = Properties.Resources.WatermarkPage_RotationTip;
            _rotation.Size = new Size(96, 24);
            _rotation.TabIndex = 6;
            _rotation.TextEditorWidth = 25;

            // _opacityLevel

            _opacityLevel.Id = "3B2FAA7C-0E7B-467c-A5AD-8139E4137806";
            _opacityLevel.LabelText = Properties.Resources.WatermarkPage_Opacity;
            _opacityLevel.Location = new Point(151, 42);
            _opacityLevel.Name = "_opacityLevel";
            _opacityLevel.ScreenTip.Caption = Properties.Resources.WatermarkPage_OpacityLevel;
            _opacityLevel.ScreenTip.Text = Properties.Resources.WatermarkPage_OpacityLevelTip;
            _opacityLevel.Size = new Size(96, 24);
            _opacityLevel.TabIndex = 7;
            _opacityLevel.TextEditorWidth = 25;
            _opacityLevel.Value = new decimal(new int[] { 100, 0, 0, 0 });

            // _rotationDescription

            _rotationDescription.Id = "EA0F554A-77BF-40bf-998F-9A43D2C750FF";
            _rotationDescription.Location = new Point(248, 10);
            _rotationDescription.Name = "_rotationDescription";
            _rotationDescription.Size = new Size(90, 24);
            _rotationDescription.TabIndex = 12;
            _rotationDescription.Text = Properties.Resources.WatermarkPage_Degree;
            _rotationDescription.TextAlignment = ContentAlignment.MiddleCenter;

            // _opacityLevelDescription

            _opacityLevelDescription.Id = "17796627-9ABB-4dcf-9740-081B0229414F";
            _opacityLevelDescription.Location = new Point(248, 42);
            _opacityLevelDescription.Name = "_opacityLevelDescription";
            _opacityLevelDescription.Size = new Size(10, 24);
            _opacityLevelDescription.TabIndex = 13;
            _opacityLevelDescription.Text = Properties.Resources.WatermarkPage_Percentage;
            _opacityLevelDescription.TextAlignment = ContentAlignment.MiddleCenter;

            // _overlay

            _overlay.Checked = false;
            _overlay.Id = "861b2ab8-d24a-479c-972a-2da8c2f67430";
            _overlay.ImageAlign = ContentAlignment.MiddleLeft;
            _overlay.InformativenessFixedLevel = "Elegant.Ui.ButtonInformativenessLevel:SmallImage";
            _overlay.Location = new Point(480, 235);
            _overlay.Name = "_overlay";
            _overlay.RadioGroupName = "WatermarkLevel";
            _overlay.ScreenTip.Caption = Properties.Resources.WatermarkPage_Overlay;
            _overlay.ScreenTip.Text = Properties.Resources.WatermarkPage_OverlayTip;
            _overlay.Size = new Size(143, 37);
            _overlay.TabIndex = 12;
            _overlay.Text = Properties.Resources.WatermarkPage_Overlay;
            _overlay.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;

            // _underlay

            _underlay.Checked = true;
            _underlay.Id = "490e461b-a649-488b-9130-0623b65b80a1";
            _underlay.ImageAlign = ContentAlignment.MiddleLeft;
            _underlay.InformativenessFixedLevel = "Elegant.Ui.ButtonInformativenessLevel:SmallImage";
            _underlay.Location = new Point(480, 273);
            _underlay.Name = "_underlay";
            _underlay.RadioGroupName = "WatermarkLevel";
            _underlay.ScreenTip.Caption = Properties.Resources.WatermarkPage_Underlay;
            _underlay.ScreenTip.Text = Properties.Resources.WatermarkPage_UnderlayTip;
            _underlay.Size = new Size(143, 37);
            _underlay.TabIndex = 13;
            _underlay.Text = Properties.Resources.WatermarkPage_Underlay;
            _underlay.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;

            // PreviewGroup

            PreviewGroup.Controls.Add(this._preview);
            PreviewGroup.DialogLauncherButtonVisible = false;
            PreviewGroup.Id = Helper.GenerateGuid();
            PreviewGroup.Location = new System.Drawing.Point(566, 3);
            PreviewGroup.Name = "PreviewGroup";
            PreviewGroup.Size = new Size(71, 94);
            PreviewGroup.TabIndex = 3;
            PreviewGroup.Text = Properties.Resources.WatermarkPage_PreviewGroup;

            // _preview

            _preview.Id = Helper.GenerateGuid();
            _preview.LargeImages.Images.AddRange(new ControlImage[] {
            new ControlImage("Normal", global::TeltaDex.Properties.Resources.Preview)});
            _preview.Location = new Point(0, 0);
            _preview.Name = "WatermarkPreview";
            _preview.ScreenTip.Caption = Properties.Resources.WatermarkPage_Preview;
            _preview.ScreenTip.Text = Properties.Resources.WatermarkPage_PreviewTip;
            _preview.Size = new System.Drawing.Size(48, 48);
            _preview.SmallImages.Images.AddRange(new ControlImage[] {
            new ControlImage("Normal", global::TeltaDex.Properties.Resources.Preview)});
            _preview.TabIndex = 0;
            _preview.Text = Properties.Resources.WatermarkPage_Preview;           
            ((System.ComponentModel.ISupportInitialize)(this.LayoutGroup)).EndInit();
            LayoutGroup.ResumeLayout(false);
            LayoutGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._horizontalPosition)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._verticalPosition)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._rotation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PreviewGroup)).EndInit();
            PreviewGroup.ResumeLayout(false);
            PreviewGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LayerGroup)).EndInit();
            LayerGroup.ResumeLayout(false);
            LayerGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._opacityLevel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
         }

        /// <summary>
        /// LayoutGallery is not created in NewUpObjects, so it must be assigned before this runs or
        /// subscribing to it throws.
        /// </summary>
        protected override void InstallEventHandlers() {
            _preview.PressedChanged += PreviewPressedChanged;

            _horizontalPosition.ValueChanged += CustomLayoutChanged;
            _verticalPosition.ValueChanged += CustomLayoutChanged;
            _rotation.ValueChanged += CustomLayoutChanged;
            _opacityLevel.ValueChanged += CustomLayoutChanged;

            // Selection can switch to or from the custom layout, so UpdatePage re-runs to enable
            // or disable the position and rotation spinners before the preview redraws.
            LayoutGallery.SelectedItemChanged += (object sender, GallerySelectedItemChangedEventArgs e) => { UpdatePage(); UpdatePreviewer(); };
            LayoutGallery.HoveredItemChanged += GalleryHoveredItemChanged;
            // Keeps the toggle in step when the previewer is shown or hidden from elsewhere; only
            // the current page's toggle follows a show. Setting Pressed here can raise
            // PreviewPressedChanged again.
            Global.MainWindow.Previewer.VisibleChanged += (object sender, System.EventArgs e) => { _preview.Pressed = Global.MainWindow.Previewer.Visible && Global.CurrentPage == this; };
            // The warning appears each time overlay becomes the checked layer, not when underlay
            // is chosen.
            _overlay.CheckedChanged += (object sender, System.EventArgs e) => { if (_overlay.Checked) Global.MainWindow.ShowWarning(Properties.Resources.OverlayTip); };
        }
        private void EnableLayoutParameters(bool enable) {
            _horizontalPosition.Enabled = enable;
            _horizontalPositionDescription.Enabled = enable;

            _verticalPosition.Enabled = enable;
            _verticalPositionDescription.Enabled = enable;

            _rotation.Enabled = enable;
            _rotationDescription.Enabled = enable;
        }
        private void CustomLayoutChanged(object sender, System.EventArgs e) {
            UpdatePreviewer();
        }
        protected void GalleryHoveredItemChanged(object sender, GalleryHoveredItemChangedEventArgs e) {
            UpdatePreviewer();
        }
        /// <summary>
        /// Reuses the previewer's informer when it already holds this path. Otherwise it takes a
        /// cached informer or builds a new one; a new one is not added to the cache here. An
        /// unreadable file shows an error with {file} replaced by the path and releases the toggle.
        /// On success, RenderEvent points at this page's RenderPage so the previewer draws the
        /// subclass's watermark.
        /// </summary>
        private void ShowPreviewer() {
            string filePath = Global.Grid.OperateItem;
            Previewer previewer = Global.MainWindow.Previewer;
            if (previewer.PageInformer == null || previewer.PageInformer.Path != filePath) {
                PdfPageInformer pageInformer = null;
                pageInformer = PdfPageInformer.Cache.ContainsKey(filePath) ? PdfPageInformer.Cache[filePath] : new PdfPageInformer(filePath);
                if (!pageInformer.IsValid) {
                    string error = Properties.Resources.UnableToOpenFile;
                    error = error.Replace("{file}",filePath);
                    Global.MainWindow.ShowError(error);
                    _preview.Pressed = false;
                    return;
                }
                previewer.PageInformer = pageInformer;
            }
            previewer.Show();
            Global.MainWindow.FitClientControl(previewer);
            previewer.BringToFront();
            previewer.RenderEvent = new PdfSharp.Forms.PagePreview.RenderEvent(RenderPage);
            Global.MainWindow.UpdateRibbon();
        }
        /// <summary>
        /// Static because it touches only the shared main window; the ribbon is refreshed after the
        /// previewer hides.
        /// </summary>
        private static void HidePreviewer() {
            Global.MainWindow.Previewer.Hide();
            Global.MainWindow.UpdateRibbon();
        }
        private void PreviewPressedChanged(object sender, System.EventArgs e) {
            if (_preview.Pressed) {
                ShowPreviewer();
            } else {
                HidePreviewer();
            }
        }
        protected void WatermarkChanged(object sender, System.EventArgs e) {
            UpdatePreviewer();
        }
        /// <summary>
        /// Returns before the controls exist. The preview group also needs a non-empty operate
        /// item, since ShowPreviewer opens that path.
        /// </summary>
        public override void UpdatePage() {
            if (!ComponentsInitialized) return;
            Helper.EnableControl(LayoutGroup, LayoutGroupEnabled);
            Helper.EnableControl(LayerGroup, LayoutGroupEnabled);
            EnableLayoutParameters(LayoutGroupEnabled && LayoutGallery.IsCustomLayoutSelected);
            bool fileSelected = LayoutGroupEnabled && !string.IsNullOrEmpty(Global.Grid.OperateItem);
            Helper.EnableControl(PreviewGroup, fileSelected);
            base.UpdatePage();
        }
        /// <summary>
        /// Both checks are needed: the toggle can be pressed while another page has hidden the
        /// previewer.
        /// </summary>
        protected void UpdatePreviewer() {
            if (_preview.Pressed && Global.MainWindow.Previewer.Visible) {
                Global.MainWindow.Previewer.UpdatePreviewer();
            }            
        }
        /// <summary>
        /// For row i, the destination name is joined to the output folder, e.g. C:\out and a.pdf
        /// give C:\out\a.pdf. If the name is itself rooted, Path.Combine returns it unchanged.
        /// </summary>
        protected override DestinationItem GetIthActionItem(SellanexGrid grid, int i) {            
            return new DestinationItem {
                Source = (string)grid.Source.GetValueAt(i),
                Destination = System.IO.Path.Combine(Global.MainWindow.OutputFolder, (string)grid.Destination.GetValueAt(i)),
            };
        }
    }
}
