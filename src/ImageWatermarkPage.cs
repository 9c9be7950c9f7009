/*
 * Offers an image-watermark ribbon page: a gallery of images, a scale drop-down and the shared
 * layout controls feed a watermark option and a live preview. The watermark image is rebuilt from
 * the controls on every read, so the preview follows hover, selection, scale and opacity.
 * NewUpObjects creates the gallery and groups, InitializeComponent lays them out and creates the
 * scale drop-down, and InstallEventHandlers subscribes to all of them, so it can only run after
 * both.
 */
using System.Drawing;
using System.Windows.Forms;
using Elegant.Ui;
using TeltaDex.Properties;
using PdfSharp.Drawing;
using Control=Elegant.Ui.Control;

namespace TeltaDex
{
    internal class ImageWatermarkPage : WatermarkPage
    {
        private RibbonGroup _imageGroup;
        private WatermarkImagesGallery _watermarkImages;
        private ImageScaleDropDown _imageScaleDropDown;
        private XImage WatermarkImage
        {
            get
            {
                // A hovered gallery image takes precedence over the selected one, so pointing at
                // an item previews it before it is chosen.
                var image = _watermarkImages.HoveredImage ?? _watermarkImages.SelectedImage;
                Image resized = null;
                // Scale index 0 keeps the image at full size and leaves resized null, which the
                // using block below accepts; otherwise a 400x300 image at ratio 0.5 becomes
                // 200x150, and fractional sizes are truncated by the int cast.
                if (_imageScaleDropDown.SelectedScaleIndex != 0)
                {
                    var ratio = _imageScaleDropDown.SelectedScaleRatio;
                    var newWidth = (int) (image.Width*ratio);
                    var newHeight = (int) (image.Height*ratio);
                    image = resized = image.ResizeImage(newWidth, newHeight, false);
                }
                // Opacity is applied to the pixels here, so every read of this property builds a
                // new image, which the returned XImage holds; the resized one is released.
                using (resized)
                    return XImage.FromGdiPlusImage(image.Transparentify(WatermarkLayout.Opacity));
            }
        }
        private bool ImageSelected { get { return _watermarkImages.SelectedItem != null; } }
        /// <summary>
        /// The page can act only when the base conditions hold and an image is actually selected; a
        /// hovered image alone does not count.
        /// </summary>
        public override bool ReadyToAct{ get{return base.ReadyToAct&&ImageSelected;}}
        protected override WatermarkOption PageOption
        {
            get
            {
                // Each read calls WatermarkImage again, so every option carries its own freshly
                // scaled and faded image.
                return new WatermarkOption {Element = WatermarkImage, Layout = WatermarkLayout};
            }
        }
        protected override string DestinationSuffix { get { return Resources.ImageWatermarkPage_DestinationSuffix; } }

        protected override void NewUpObjects()
        {
            base.NewUpObjects();
            _imageGroup = new RibbonGroup();
            _watermarkImages = new WatermarkImagesGallery();
            LayoutGallery = new ImageLayoutGallery();
        }

        /// <summary>
        /// Must run after NewUpObjects, since it lays out the groups and gallery created there.
        /// </summary>
        protected override void InitializeComponent()
        {
            base.InitializeComponent();
            ((System.ComponentModel.ISupportInitialize) (this)).BeginInit();
            _imageScaleDropDown = new ImageScaleDropDown();
            ((System.ComponentModel.ISupportInitialize) (_imageGroup)).BeginInit();
            _imageGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (_watermarkImages)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (_watermarkImages.Popup)).BeginInit();
            LayoutGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(LayoutGallery)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(LayoutGallery.Popup)).BeginInit();
            SuspendLayout();
            Controls.Add(_imageGroup);
            Controls.Add(LayoutGroup);
            Controls.Add(LayerGroup);
            Controls.Add(PreviewGroup);
            _imageGroup.Controls.Add(_watermarkImages);
            _imageGroup.Controls.Add(_imageScaleDropDown);
            _imageGroup.DialogLauncherButtonVisible = false;
            _imageGroup.Id = "c6e5f708-03d2-4eca-bf1c-50a804381835";
            _imageGroup.Location = new System.Drawing.Point(4, 3);
            _imageGroup.Name = "_imageGroup";
            _imageGroup.Size = new System.Drawing.Size(49, 0);
            _imageGroup.TabIndex = 3;
            _imageGroup.Text = Resources.ImageWatermarkPage_Image;
            _watermarkImages.Id = "2b34928d-ecef-4b72-84dc-f9729c89cce4";
            _watermarkImages.ItemContentPadding = new Padding(6);
            _watermarkImages.ItemHeight = 62;
            _watermarkImages.ItemWidth = 80;
            _watermarkImages.Location = new System.Drawing.Point(14, 5);
            _watermarkImages.Name = "_watermarkImages";
            _watermarkImages.Popup.PlacementMode = PopupPlacementMode.TopCenter;
            _watermarkImages.Popup.Size = new System.Drawing.Size(100, 100);
            _watermarkImages.PopupMinimumItemsInRowCount = 3;
            _watermarkImages.Size = new System.Drawing.Size(19, 0);
            _watermarkImages.TabIndex = 0;
            LayoutGroup.Controls.Add(LayoutGallery);
            LayoutGroup.Controls.SetChildIndex(LayoutGallery, 0);
            LayoutGallery.Id = "120d46fb-7641-4a83-ad3c-135729461f01";
            LayoutGallery.Location = new System.Drawing.Point(12, 5);
            LayoutGallery.Name = "LayoutGallery";
            LayoutGallery.Popup.PlacementMode = PopupPlacementMode.TopCenter;
            LayoutGallery.Popup.Size = new System.Drawing.Size(100, 100);
            LayoutGallery.Size = new System.Drawing.Size(19, 0);
            LayoutGallery.TabIndex = 15;
            ((System.ComponentModel.ISupportInitialize) (_imageGroup)).EndInit();
            _imageGroup.ResumeLayout(false);
            _imageGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (_watermarkImages.Popup)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (_watermarkImages)).EndInit();
            LayoutGroup.ResumeLayout(false);
            LayoutGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(LayoutGallery.Popup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(LayoutGallery)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        protected override void RenderPage(XGraphics gfx)
        {
            // Builds a new XImage from the current controls on each render.
            SharpHelper.AddImageToXGraphics(gfx, WatermarkImage, WatermarkLayout);
        }

        protected override void InstallEventHandlers()
        {
            base.InstallEventHandlers();
            _watermarkImages.SelectedItemChanged+=WatermarkImagesGallerySelectedItemChanged;
            _watermarkImages.HoveredItemChanged+=GalleryHoveredItemChanged;
            // Selection, hover and scale changes all end in a preview refresh.
            _imageScaleDropDown.SelectedIndexChanged += (sender, e) => UpdatePreviewer();
        }

        private void WatermarkImagesGallerySelectedItemChanged(object sender, GallerySelectedItemChangedEventArgs e)
        {
            UpdatePreviewer();
        }

        public override void UpdatePage()
        {
            // Controls are not yet built before initialization finishes, so the update is skipped.
            if(!ComponentsInitialized)
                return;
            var enableControls = !Global.MainWindow.IsBusy;
            _watermarkImages.EnableControl(enableControls);
            // Layout settings stay disabled while the main window is busy or until an image has
            // been selected.
            LayoutGroupEnabled=enableControls&&ImageSelected;
            base.UpdatePage();
        }

        protected override void InitializeActor()
        {
            Actor=new ImageWatermarker();
        }
    }
}
