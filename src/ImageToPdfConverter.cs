/*
 * Adds the pages of one image file to an existing PDF document. TIFF files are sent to the TIFF
 * converter, which adds one page per frame, and every other image becomes a single page. The
 * return value is the number of pages added.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace TeltaDex
{
    static class ImageToPdfConverter
    {
        public static int ImageToPdfPage(PdfDocument doc, string imageFilePath)
        {
            // TIFF files can hold several frames, so they are routed away before the single-frame
            // path below.
            if (TiffToPdfConverter.IsTiffFile(imageFilePath))
                return TiffToPdfConverter.ImageToPdfPage(doc, imageFilePath);

            using var picture = System.Drawing.Image.FromFile(imageFilePath);
            using var image = XImage.FromGdiPlusImage(picture);
            var page = doc.AddPage();  // New page for image
            // Setting the page size to the image size in points lets the image, drawn at the
            // origin, fill the page exactly.
            page.Width = image.PointWidth;
            page.Height = image.PointHeight;

            using XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Prepend);  //Create drawing surface
            gfx.DrawImage(image, 0, 0);
            // The count is always 1 here; the TIFF branch returns its own frame count.
            return 1;
        }

        private static MemoryStream GetImage(string imageFileName)
        {
            var ms = new MemoryStream();
            // Convert bitmap 
            ImageFormat fileFormat = FileFormat.PngImages.IsOneOf(imageFileName) ? ImageFormat.Png : ImageFormat.Jpeg;
            Helper.FromFile(imageFileName).Save(ms, fileFormat);
            return ms;
        }
    }
}
