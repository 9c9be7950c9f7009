/*
 * Splits the work item's source PDF into one file per page inside a new timestamped folder under
 * the output folder. Each page gets its own Document, file stream and PdfCopy, which
 * SharpHelper.ClosePdf receives together with Reader once that page is copied.
 */
namespace TeltaDex
{
    internal class PdfBurster : SimpleActor<ActionItem, object>
    {
        protected override void Manipulate()
        {
            iTextSharp.text.pdf.PdfCopy copy = null;
            iTextSharp.text.Document doc = null;
            System.IO.FileStream fStream = null;
            System.IO.FileStream inputStream = null;

            var fileName = System.IO.Path.GetFileNameWithoutExtension(WorkItem.Source);
            // For "report.pdf" this is "report.Bursted" plus the timestamp and a trailing
            // backslash.
            var parentDirName = System.IO.Path.Combine(Global.MainWindow.OutputFolder,
                fileName + _outputFolderSuffix + Helper.TimeStamp + @"\");

            System.IO.Directory.CreateDirectory(parentDirName);

            var pageFileName = fileName + _pagePrefix;
            try
            {
                for (var page = 1; page <= Reader.NumberOfPages; page++)
                {
                    // Page 3 of "report.pdf" becomes "report" + the page prefix + "3.pdf".
                    var currPageFile = pageFileName + page + ".pdf";
                    var fullPathOut = System.IO.Path.Combine(parentDirName, currPageFile);
                    fStream = System.IO.File.OpenWrite(fullPathOut);
                    // Using the rotated page size keeps each output page's orientation.
                    doc = new iTextSharp.text.Document(Reader.GetPageSizeWithRotation(page));
                    copy = new iTextSharp.text.pdf.PdfCopy(doc, fStream);

                    doc.Open();
                    PdfPageRearranger.AddPages(Reader, copy, page, page);

                    SharpHelper.ClosePdf(doc, copy, fStream, Reader, inputStream, true);

                    // ReadPdf runs before each following page, but not after the last.
                    if (page != Reader.NumberOfPages)
                        ReadPdf();
                }
            }
            finally
            {
                // Also runs when copying throws, with the last page's objects.
                SharpHelper.ClosePdf(doc, copy, fStream, Reader, inputStream, true);
            }
        }

        private readonly string _pagePrefix = Properties.Resources.PdfBurster_PagePrefix;
        private readonly string _outputFolderSuffix = ".Bursted";
    }
}
