using System;
using System.Windows.Forms;
using PdfSharp.Fonts;

namespace TeltaDex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ThreadExceptionHandler.SetThreadExceptionHandler();
            Application.Run(CreateMainWindow());
        }

        /// <summary>
        /// Readies what the pages read when they are built, then builds the main window.
        /// </summary>
        internal static MainForm CreateMainWindow()
        {
            // Windows' own fonts come first; where the platform has none, PDFsharp's fallback sets
            // the text.
            if (GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
            ImageLayoutGallery.InitializeLayouts();
            WatermarkImagesGallery.GenerateItems();
            return new MainForm();
        }
    }
}
