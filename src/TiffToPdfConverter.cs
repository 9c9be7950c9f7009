/*
 * Identifies TIFF files by their format and writes each frame of a TIFF into its own PDF page. The
 * file is opened once, and every frame is extracted from that open image in order. Each page is
 * sized to its frame.
 */
using System.Drawing;

using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace TeltaDex
{
    static class TiffToPdfConverter
    {
        public static bool IsTiffFile(string fileName)
        {
            return FileFormat.TiffImage.IsOneOf(fileName);
        }

        public static int ImageToPdfPage(PdfDocument doc, string imageFilePath)
        {
            // The page count is read before the loop, so it sets how many pages are added.
            int pageCount = TiffImageSplitter.GetPageCount(imageFilePath);
            using var tiffFile = System.Drawing.Image.FromFile(imageFilePath);
            // The loop index starts at zero, but the splitter is passed pageNumber + 1, so a
            // three-frame file requests frames 1, 2 and 3.
            for (int pageNumber = 0; pageNumber < pageCount; pageNumber++)
            {
                // Extract tiff page
                using var frame = TiffImageSplitter.GetTiffImage(tiffFile, pageNumber + 1);
                using var image = XImage.FromGdiPlusImage(frame);

                // Each frame gets a new page sized in points to match it, so drawing at the origin
                // fills the page.
                var page = doc.AddPage();  // New page for image
                page.Width = image.PointWidth;
                page.Height = image.PointHeight;

                using XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Prepend);  //Create drawing surface
                gfx.DrawImage(image, 0, 0);
            }
            // The returned count equals the number of pages added to the document.
            return pageCount;
        }
    }
}
