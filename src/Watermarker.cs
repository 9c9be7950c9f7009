/*
 * Stamps a watermark onto every page of a PDF. A subclass draws its element with PdfSharp onto a
 * one-page document sized to the element. That page is saved to memory, reopened with iTextSharp
 * and imported once as a template. For each page, the layout's matrix then places the template
 * over or under the page content.
 */
using System.IO;
using System.Drawing.Drawing2D;
using iTextSharp.text.pdf;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

namespace TeltaDex
{
    internal abstract class Watermarker : SinglePdfManipulator<WatermarkOption>
    {
        /// <summary>
        /// Initial capacity only; the stream grows if the saved document is larger.
        /// </summary>
        private const int MemoryStreamCapacity = 10240;

        protected abstract XSize ElementSize { get; }

        protected abstract void AddWatermark(XGraphics gfx);

        private SellanexLayout Layout => PageOption.Layout;

        protected override void Manipulate()
        {
            int numberOfPages = Stamper.Reader.NumberOfPages;
            PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
            PdfSharp.Pdf.PdfPage pageToAdd = document.AddPage();
            pageToAdd.Width = ElementSize.Width;
            pageToAdd.Height = ElementSize.Height;
            XGraphics gfx = XGraphics.FromPdfPage(pageToAdd, XGraphicsPdfPageOptions.Prepend);

            AddWatermark(gfx);

            MemoryStream memoryStream = new MemoryStream(MemoryStreamCapacity);
            document.Save(memoryStream);

            PdfReader watermarkReader = new PdfReader(memoryStream.ToArray());
            // Imported once and reused as the template for every page.
            PdfImportedPage page = Stamper.GetImportedPage(watermarkReader, 1);
            try
            {
                for (int i = 1; i <= numberOfPages; i++)
                {
                    // Any layer other than Overlay, including the Underlay that the built-in
                    // layouts set, draws beneath the page content.
                    PdfContentByte cb = Layout.EmbeddingLayer == WatermarkEmbeddingLayer.Overlay
                        ? Stamper.GetOverContent(i)
                        : Stamper.GetUnderContent(i);
                    var actualBox = SharpHelper.GetActualPageSize(Stamper.Reader, i);
                    Matrix matrix = Layout.PerformLayoutOnPdfPage(actualBox, ElementSize.ToSizeF());
                    var e = matrix.Elements;
                    // The six matrix elements are the a, b, c, d, e, f affine values that
                    // ConcatCtm takes, so the template drawn at 0,0 lands where the layout places
                    // it.
                    cb.ConcatCtm(e[0], e[1], e[2], e[3], e[4], e[5]);
                    cb.AddTemplate(page, 0, 0);
                }
            }
            finally
            {
                // Closes the watermark reader and its stream even when a page fails.
                SharpHelper.ClosePdf(watermarkReader, memoryStream);
            }
        }
    }
}
