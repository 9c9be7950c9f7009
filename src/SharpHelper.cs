/*
 * Gathers iTextSharp and PdfSharp helpers used when reading and previewing PDFs. The ClosePdf
 * overloads close whichever of document, writer, stamper, reader and streams are not null, in a
 * fixed order, and can optionally trigger garbage collection. The size helpers pick the first page
 * box the page defines and apply its rotation. The drawing helpers place text or an image on a
 * preview page through a layout matrix.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfSharp.Drawing;
using TeltaDex.Properties;

namespace TeltaDex
{
    internal static class SharpHelper
    {
        /// <summary>
        /// The document is closed before its writer, and the writer before the output stream.
        /// Closing the document pushes its remaining content through the writer into the stream, so
        /// disposing the stream first would lose that output.
        /// </summary>
        public static void ClosePdf(Document document, PdfWriter writer, Stream outputStream, PdfReader reader, Stream inputStream, bool collectGarbage)
        {
            if (document != null)
                document.Close();

            if (writer != null)
                writer.Close();

            if (outputStream != null)
                outputStream.Dispose();

            if (reader != null)
                reader.Close();

            if (inputStream != null)
                inputStream.Dispose();

            if (collectGarbage)
                Helper.CollectGarbage();
        }

        /// <summary>
        /// The stamper is closed before the output stream it writes to. The reader and its input
        /// stream follow, in the same order as the document overload.
        /// </summary>
        public static void ClosePdf(PdfStamper stamper, Stream outputStream, PdfReader reader, Stream inputStream, bool collectGarbage)
        {
            if (stamper != null)
                stamper.Close();

            if (outputStream != null)
                outputStream.Dispose();

            if (reader != null)
                reader.Close();

            if (inputStream != null)
                inputStream.Dispose();

            if (collectGarbage)
                Helper.CollectGarbage();
        }

        /// <summary>
        /// The shorter overloads pass null for objects they do not take and never collect garbage.
        /// </summary>
        public static void ClosePdf(Document document, PdfWriter writer, Stream outputStream, PdfReader reader, Stream inputStream)
        {
            ClosePdf(document, writer, outputStream, reader, inputStream, false);
        }

        public static void ClosePdf(Document document, PdfWriter writer, Stream outputStream)
        {
            ClosePdf(document, writer, outputStream, null, null);
        }

        public static void ClosePdf(PdfReader reader, Stream inputStream)
        {
            ClosePdf(null, null, null, reader, inputStream);
        }

        public static void ClosePdf(PdfStamper stamper, Stream outputStream, PdfReader reader, Stream inputStream)
        {
            ClosePdf(stamper, outputStream, reader, inputStream, false);
        }

        /// <summary>
        /// This method is not reliable due to being unable to predict if a password is needed to open the file
        /// Check If File Validated First
        /// </summary>
        /// <param name="pdfFileName"></param>
        /// <returns></returns>
        public static int GetNumberOfPagesOfPdfFile(string pdfFileName)
        {
            PdfReader reader = null;
            try
            {
                // Null is given as the owner password, so a protected or unreadable file throws.
                reader = new PdfReader(new RandomAccessFileOrArray(pdfFileName), null);
                return reader.NumberOfPages;
            }
            catch 
            {
                // Any failure, including a bad path or a damaged file, yields 0, which callers
                // cannot tell apart from an empty document.
                return 0;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        private static PdfArray GetXBox(PdfDictionary page, PdfName boxName)
        {
            return page.GetAsArray(boxName);
        }

        private static Rectangle GetRectFromBox(PdfArray box)
        {
            // The normalized rectangle has its lower-left corner at the smaller coordinates,
            // whatever order the box array lists them in.
            return PdfReader.GetNormalizedRectangle(box);
        }

        private static Rectangle GetPageActualSizeWithRotation(PdfReader reader, int pageNo, Rectangle rect)
        {
            var rotation = reader.GetPageRotation(pageNo);
            // Each 90-degree step rotates once, which swaps width and height. For example, a
            // 612x792 box with rotation 90 becomes 792x612, and with rotation 180 it returns to
            // 612x792. A rotation of 0 leaves the box unchanged.
            while (rotation > 0)
            {
                rect = rect.Rotate();
                rotation -= 90;
            }
            return rect;
        }

        /// <summary>
        /// This function is used to return the actual page size including rotations
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="pageNo"></param>
        /// <returns></returns>
        public static Rectangle GetActualPageSize(PdfReader reader, int pageNo)
        {
            // Out-of-range page numbers yield an empty 0x0 rectangle instead of throwing.
            if (pageNo < 1 || pageNo > reader.NumberOfPages)
            {
                return new Rectangle(0, 0, 0, 0);
            }
            var page = reader.GetPageNRelease(pageNo);

            // Boxes are tried from the most specific to the most general: ArtBox, TrimBox,
            // BleedBox, CropBox, then MediaBox. The first one the page defines wins.
            var arrBox = GetXBox(page, PdfName.Artbox);
            if (arrBox != null)
            {
                return GetPageActualSizeWithRotation(reader, pageNo, GetRectFromBox(arrBox));
            }

            arrBox = GetXBox(page, PdfName.Trimbox);
            if (arrBox != null)
            {
                return GetPageActualSizeWithRotation(reader, pageNo, GetRectFromBox(arrBox));
            }

            arrBox = GetXBox(page, PdfName.Bleedbox);
            if (arrBox != null)
            {
                return GetPageActualSizeWithRotation(reader, pageNo, GetRectFromBox(arrBox));
            }

            arrBox = GetXBox(page, PdfName.Cropbox);
            if (arrBox != null)
            {
                return GetPageActualSizeWithRotation(reader, pageNo, GetRectFromBox(arrBox));
            }

            arrBox = GetXBox(page, PdfName.Mediabox);
            if (arrBox == null)
            {
                // With no box at all, the reader's own rotated page size is used.
                return reader.GetPageSizeWithRotation(pageNo);
            }
            else
            {
                return GetPageActualSizeWithRotation(reader, pageNo, GetRectFromBox(arrBox));
            }
        }

        /// <summary>
        /// Draws the text from the top-left corner of its own measured box, so the drawing fills the
        /// Size that Text reports.
        /// </summary>
        public static void DrawTextToXGraphics(XGraphics gfx, Text text)
        {
            var size = text.Size;
            gfx.DrawString(text.String, text.Font, new XSolidBrush(text.Color), new XRect(0, 0, size.Width, size.Height), XStringFormats.TopLeft);
        }

        /// <summary>
        /// Draws the text on a preview page, placed by the layout's preview matrix.
        /// </summary>
        public static void AddTextToXGraphics(XGraphics gfx, Text text, SellanexLayout layout)
        {
            // Saving and restoring the graphics state keeps the layout transform from leaking into
            // later drawing on the same page.
            var state = gfx.Save();
            // The layout builds its matrix from the page size and the measured text size, then
            // draws the text at the origin of the transformed space.
            gfx.MultiplyTransform(layout.PerformLayoutOnPreviewPage(gfx.PageSize.ToSizeF(), text.Size.ToSizeF()));
            DrawTextToXGraphics(gfx, text);
            gfx.Restore(state);
        }

        public static void AddImageToXGraphics(XGraphics gfx, XImage image, SellanexLayout layout)
        {
            var state = gfx.Save();
            gfx.MultiplyTransform(layout.PerformLayoutOnPreviewPage(gfx.PageSize.ToSizeF(), image.Size.ToSizeF()));
            // The image is drawn at the origin, and the layout matrix alone decides where it lands
            // and how it is scaled.
            gfx.DrawImage(image, 0, 0);
            gfx.Restore(state);
        }

        /// <summary>
        /// Every preview render builds new fonts and images, so their memory is handed back at once.
        /// </summary>
        public static void OptimizeMemoryUsage()
        {
            Helper.CollectGarbage();
        }
    }
}
