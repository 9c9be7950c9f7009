/*
 * Offers a text-watermark ribbon page: a text box, font family and size boxes and a colour
 * gallery, plus the shared layout controls, describe the text that is previewed and applied. Each
 * read of WaterText gathers the current values, preferring hovered items over selected ones so the
 * preview follows the pointer, and turns them into a PDF font and a colour whose alpha comes from
 * the layout opacity. The colour fields are refreshed from the gallery on every colour read, so
 * they always match the control. Font, colour and layout controls are disabled until some text is
 * typed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elegant.Ui;
using TeltaDex.Properties;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PJLControls;
using Control=Elegant.Ui.Control;
using TextBox=Elegant.Ui.TextBox;

namespace TeltaDex
{
    internal class TextWatermarkPage : WatermarkPage
    {
        /// <summary>
        /// Color.Empty means nothing is hovered, so the selected colour is used.
        /// </summary>
        private Color hoverColor = Color.Empty;
        /// <summary>
        /// Kept as the fallback while the colour gallery reports no selection.
        /// </summary>
        private Color _selectedColor = Color.Black;
        private string colorName = Color.Black.Name;
        private const string DefaultFontFamily = "Arial";

        private RibbonGroup TextGroup;
        private TextBox WaterString;
        private FontFamilyComboBox FontFamily;
        private FontSizeComboBox FontSize;
        private FontColorGallery FontColor;
        
        private System.Drawing.FontFamily WatermarkFontFamily
        {
            get
            {
                // Precedence is hovered family, then selected family, then the item at
                // SupposedIndex, then the default family.
                if (FontFamily.HoveredItem != null)
                    return (System.Drawing.FontFamily) FontFamily.HoveredItem;
                var family = (System.Drawing.FontFamily) FontFamily.SelectedItem;
                //SupposedIndex为-1时直接取Items会越界，所以最后必须给出默认字体
                if (family == null && FontFamily.SupposedIndex != -1)
                    family = (System.Drawing.FontFamily) FontFamily.Items[FontFamily.SupposedIndex];
                return family ?? new System.Drawing.FontFamily(DefaultFontFamily);
            }
        }
        private float WatermarkFontSize
        {
            get
            {
                float fontSize = 12f;
                // A hovered size wins over the typed text; for example "36" gives 36.
                if (!float.TryParse(FontSize.HoveredItem != null ? FontSize.HoveredItem.ToString() : FontSize.Text, out fontSize))
                    fontSize = 12f;
                return fontSize;
            }
        }
        private Text WaterText
        {
            get
            {
                var textInfo=new Text {String = WaterString.Text};
                // An empty text box still yields a one-space string, so the text object never
                // carries an empty string.
                if (string.IsNullOrEmpty(textInfo.String))
                    textInfo.String = " ";
                textInfo.Color = WatermarkFontColor;
                var family = WatermarkFontFamily;
                var fontSize = WatermarkFontSize;
                var style = Helper.GetAvailableFontStyle(family);
                var options = new XPdfFontOptions(PdfFontEmbedding.Default);
                try
                {
                    // If the chosen family cannot be made into an XFont, the catch retries with
                    // the default family at the same size and style.
                    textInfo.Font = new XFont(family.Name, fontSize, style, options);
                }
                catch
                {
                    textInfo.Font = new XFont(DefaultFontFamily, fontSize, style, options);
                }
                
                return textInfo;
            }
        }

        protected override WatermarkOption PageOption
        {
            get
            {
                var option = new WatermarkOption {Element = WaterText};
                option.Layout = WatermarkLayout;
                return option;
            }
        }

        private XColor WatermarkFontColor
        {
            get
            {
                // Pulls the gallery's latest hover and selection into the fields first.
                UpdateWatermarkFontColor();
                Color colorToUse = hoverColor == Color.Empty ? _selectedColor : hoverColor;
                colorName = colorToUse.Name;
                
                // An opacity of 0.5 gives 127.5, which Math.Round turns into 128.
                int alpha = (int)Math.Round(WatermarkLayout.Opacity * 255f);
                return XColor.FromArgb(alpha, colorToUse.R, colorToUse.G, colorToUse.B);
            }
        }
        protected bool HasText
        {
            // Whitespace counts as text here, although WaterText treats only an empty string
            // specially.
            get { return !String.IsNullOrEmpty(WaterString.Text); }
        }
        public override bool ReadyToAct{ get{return base.ReadyToAct&&HasText;}}
        protected override string DestinationSuffix { get { return ".TextMark"; } }

        protected override void NewUpObjects()
        {
            base.NewUpObjects();
            TextGroup = new RibbonGroup();
            WaterString = new TextBox();
            FontFamily = new FontFamilyComboBox();
            FontSize = new FontSizeComboBox();
            FontColor = new FontColorGallery();
            LayoutGallery = new TextLayoutGallery();
        }

        protected override void InitializeComponent()
        {
            base.InitializeComponent();
            ((System.ComponentModel.ISupportInitialize) (this)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (TextGroup)).BeginInit();
            TextGroup.SuspendLayout();
            LayoutGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (LayoutGallery)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (LayoutGallery.Popup)).BeginInit();
            SuspendLayout();
            Controls.Add(TextGroup);
            Controls.Add(LayoutGroup);
            Controls.Add(LayerGroup);
            Controls.Add(PreviewGroup);
            TextGroup.Controls.Add(WaterString);
            TextGroup.Controls.Add(FontFamily);
            TextGroup.Controls.Add(FontSize);
            TextGroup.Controls.Add(FontColor);
            TextGroup.DialogLauncherButtonVisible = false;
            TextGroup.Id = "41142d5a-3a6b-4a47-a1da-72ac769c80d7";
            TextGroup.Location = new System.Drawing.Point(4, 3);
            TextGroup.Name = "TextGroup";
            TextGroup.Size = new System.Drawing.Size(216, 94);
            TextGroup.TabIndex = 0;
            TextGroup.Text = Resources.TextWatermarkPage_Text;
            WaterString.BannerText = Resources.TextWatermarkPage_WatermarkText;
            WaterString.Id = "ff4efc4c-5e24-45c5-9ec8-2fb1a3f3319b";
            WaterString.Location = new System.Drawing.Point(4, 2);
            WaterString.Name = "WaterString";
            WaterString.Size = new System.Drawing.Size(169, 24);
            WaterString.TabIndex = 1;
            WaterString.TextEditorWidth = 140;
            FontFamily.DisplayMember = "Name";
            FontFamily.DrawMode = DrawMode.OwnerDrawFixed;
            FontFamily.DropDownHeight = 210;
            FontFamily.DropDownWidth = 300;
            FontFamily.DroppedDown = false;
            FontFamily.FormattingEnabled = false;
            FontFamily.Id = "c413ac3f-89f2-4cbc-931c-500390089ca7";
            FontFamily.Location = new System.Drawing.Point(4, 26);
            FontFamily.Name = "FontFamily";
            FontFamily.ScreenTip.Caption = Resources.TextWatermarkPage_Font;
            FontFamily.ScreenTip.Text = Resources.TextWatermarkPage_FontFaceTip;
            FontFamily.Size = new System.Drawing.Size(169, 24);
            FontFamily.Sorted = false;
            FontFamily.TabIndex = 0;
            FontFamily.Text = "Arial";
            FontFamily.TextEditorWidth = 125;
            FontSize.BackColor = SystemColors.Window;
            FontSize.DrawMode = DrawMode.Normal;
            FontSize.DroppedDown = false;
            FontSize.FormattingEnabled = false;
            FontSize.Id = "d6d3fe9d-7fbc-4b17-8947-7324b1388fcf";
            FontSize.Location = new System.Drawing.Point(1, 0);
            FontSize.Name = "FontSize";
            FontSize.ScreenTip.Caption = Resources.TextWatermarkPage_FontSize;
            FontSize.ScreenTip.Text = Resources.TextWatermarkPage_FontSizeTip;
            FontSize.Size = new System.Drawing.Size(125, 23);
            FontSize.Sorted = false;
            FontSize.TabIndex = 2;
            FontSize.Text = "36";
            FontSize.TextEditorWidth = 125;
            FontColor.Id = "92cca1ce-b1ec-4f2f-8f38-19ed2ee60276";
            FontColor.InformativenessMinimumLevel = "Elegant.Ui.RibbonGroupButtonInformativenessLevel:LargeImageWithText";
            FontColor.Location = new System.Drawing.Point(48, 0);
            FontColor.Name = "FontColor";
            FontColor.ScreenTip.Caption = Resources.TextWatermarkPage_FontColor;
            FontColor.ScreenTip.Text = Resources.TextWatermarkPage_FontColorTip;
            FontColor.Text = Resources.TextWatermarkPage_Color;
            FontColor.Size = new System.Drawing.Size(34, 24);
            FontColor.TabIndex = 5;
            LayoutGroup.Controls.Add(LayoutGallery);
            LayoutGroup.Controls.SetChildIndex(LayoutGallery, 0);
            LayoutGallery.Id = "6f35ad47-8635-472a-98b2-9b7b2794b6e2";
            LayoutGallery.Location = new System.Drawing.Point(4, 5);
            LayoutGallery.MaximumItemsInRowCount = 3;
            LayoutGallery.MinimumItemsInRowCount = 1;
            LayoutGallery.Name = "TextLayoutGallery";
            LayoutGallery.Popup.PlacementMode = PopupPlacementMode.TopCenter;
            LayoutGallery.Popup.Size = new System.Drawing.Size(100, 100);
            LayoutGallery.PopupMinimumItemsInRowCount = 5;
            LayoutGallery.Size = new System.Drawing.Size(19, 66);
            LayoutGallery.TabIndex = 15;
            ((System.ComponentModel.ISupportInitialize) (TextGroup)).EndInit();
            TextGroup.ResumeLayout(false);
            TextGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (LayoutGallery.Popup)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (LayoutGallery)).EndInit();
            LayoutGroup.ResumeLayout(false);
            LayoutGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (this)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        protected override void InitializeActor()
        {
            Actor=new TextWatermarker();
        }

        protected override void RenderPage(XGraphics gfx)
        {
            SharpHelper.AddTextToXGraphics(gfx, WaterText, WatermarkLayout);
            SharpHelper.OptimizeMemoryUsage();
        }

        protected override void InstallEventHandlers()
        {
            base.InstallEventHandlers();
            FontFamily.SelectedIndexChanged += WatermarkChanged;
            FontFamily.HoveredItemChanged += WatermarkChanged;
            FontFamily.SupposedIndexChanged += WatermarkChanged;
            // Typing changes HasText, which gates the font controls and ReadyToAct, so the page,
            // the preview and the act button are all refreshed.
            WaterString.TextChanged += (sender, e) =>{UpdatePage();UpdatePreviewer();Global.MainWindow.UpdateActButton();};
            FontSize.TextEditor.TextChanged += WatermarkChanged;
            FontSize.HoveredItemChanged += WatermarkChanged;
            // Also stores the new selection in _selectedColor, so it stays in effect after the
            // hover ends.
            FontColor.SelectedColorChanged += (sender, e) =>{WatermarkChanged(sender, e);UpdateWatermarkFontColor();};
            FontColor.HoveredColorChanged += WatermarkChanged;
        }

        public override void UpdatePage()
        {
            if(!ComponentsInitialized)
                return;
            var enableControls = !Global.MainWindow.IsBusy;
            
            WaterString.EnableControl(enableControls);
            // Font settings stay unavailable until there is text to format.
            FontFamily.EnableControl(enableControls&&HasText);
            FontSize.EnableControl(enableControls&&HasText);
            FontColor.EnableControl(enableControls&&HasText);
            LayoutGroupEnabled=enableControls&&HasText;
            base.UpdatePage();
        }

        private void ChangeSelectedColor(Color color)
        {
            _selectedColor = color;
            // Writes the colour back to the gallery so that the control and the field agree.
            FontColor.SelectedColor = color;
        }
        private void UpdateWatermarkFontColor()
        {
            hoverColor = FontColor.HoveredColor;
            // An empty selection leaves the previous colour, initially black, in place.
            if (FontColor.SelectedColor == Color.Empty) return;
            colorName = FontColor.SelectedColor.Name;
            ChangeSelectedColor(FontColor.SelectedColor);
        }

        public override void OnTabPageChanged()
        {
            base.OnTabPageChanged();
            // Closes the colour panel when this page is no longer the current one.
            if (Global.CurrentPage != this)
                FontColor.HideColorPanel();
        }
    }
}
