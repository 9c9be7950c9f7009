/*
 * Holds application-wide constants and shared state: the main window reference with shortcuts to
 * its current ribbon page and grid, the last-used user name, email address and message, and one
 * lazily created certificate drop-down shared by the pages that show it.
 */
using System.Drawing;
using System.Windows.Forms;
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex {
    public static class Global {
        public const string Vista = "Vista";
        public const string PdfExt = ".pdf";
        public const int ExchangeRateOfSecondToMilliseconds = 1000;
        private const int MainFormHorizontalMargin = 100;
        public const int CommandBarHeight = 100;
        public const string HomePageUrl = "http://www.product-site.example";
        public const string ProEditionDownloadLink = "http://www.product-site.example/Downloads/BatchPDFPro.zip";
        public const string SupportEmail = "support@vendor.example";
        public const string EmailSenderDelegate = "sender@vendor.example";
        public const string AppName = "Batch PDF Encrypt";
        private static MainForm _mainWindow;
        private static CertificateDropDown certificate = null;

        /// <summary>
        /// Builds the drop-down on first read, so every caller gets the same instance.
        /// </summary>
        public static CertificateDropDown Certificate {
            get {
                if (certificate == null) {
                    InitializeCertificateDropDown();
                }
                return certificate;
            }
        }

        /// <summary>
        /// Computed once when the class is initialized: on a 1920-pixel-wide primary screen this is
        /// 1720 by 600.
        /// </summary>
        public static Size MinimumSizeOfMainForm = new Size(Screen.PrimaryScreen.Bounds.Width - 200, 600);

        internal static MainForm MainWindow {
            get { return _mainWindow; }
            // Null assignments are ignored, so once a window is set the reference cannot be
            // cleared.
            set {
                if (value != null) {
                    _mainWindow = value;
                }
            }
        }
        /// <summary>
        /// Both this and Grid return null until MainWindow has been assigned.
        /// </summary>
        internal static SellanexRibbonPage CurrentPage {
            get { return _mainWindow != null ? MainWindow.CurrentPage : null; }
        }

        internal static SellanexGrid Grid {
            get { return _mainWindow != null ? MainWindow.DataGrid : null; }
        }

        public static string LastUsedUserName = string.Empty;
        public static string LastUsedEmailAddress = string.Empty;
        public static string LastUsedMessage = string.Empty;

        /// <summary>
        /// Does nothing if the drop-down already exists; otherwise creates it with a
        /// large-image-with-text minimum level, the Sign image and its screen tip.
        /// </summary>
        public static void InitializeCertificateDropDown() {
            if (certificate != null) {
                return;
            }
            certificate = new CertificateDropDown {
                InformativenessMinimumLevel = "Elegant.Ui.RibbonGroupButtonInformativenessLevel:LargeImageWithText"
            };
            certificate.LargeImages.Images.Add(new ControlImage("Normal", Resources.Sign));
            certificate.ScreenTip.Caption = Resources.Certificate;
            certificate.ScreenTip.Text = Resources.CertificateDropDownTip;
        }
    }
}
