/*
 * Turns one image file into a PDF file: after the item is checked, a new document receives the
 * image's pages and is saved to the destination.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace TeltaDex
{
    class ImageConverter : Actor<DestinationItem, object>
    {
        protected override void Work()
        {
            // Destination is passed by ref, so this check may replace the path that the save below
            // uses.
            Helper.VerifyItem(WorkItem.Source, ref WorkItem.Destination);

            var doc = new PdfDocument();
            ImageToPdfConverter.ImageToPdfPage(doc, WorkItem.Source);
            doc.Save(WorkItem.Destination);
            doc.Close();
        }
}
}
