/*
 * Copies pages Start to End of the source PDF into a new destination file, keeping bookmarks
 * renumbered to the new pages, and closes every opened resource in one finally call.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace TeltaDex
{
	class PdfSplitter : Actor<SplitItem, object>
	{
		protected override void Work()
		{
			Helper.VerifyItem(WorkItem.Source, ref WorkItem.Destination);

			PdfReader reader = null;
			PdfCopy copier = null;
			Document document = null;
			FileStream output = null;
			FileStream fs = null;

			try
			{
				fs = File.OpenRead(WorkItem.Source);
				reader = new PdfReader(fs);
				output = File.OpenWrite(WorkItem.Destination);
				// Initial page size comes from the Start page.
				document = new Document(reader.GetPageSizeWithRotation(WorkItem.Start));

				copier = new PdfCopy(document, output);
				document.Open();

				var namedDestinations = PdfPageRearranger.GetNamedDestinations(reader);

				// An offset of 1 - Start renumbers targets so Start becomes page 1: with Start 5,
				// page 7 maps to 3.
				var bookmarks = PdfPageRearranger.ProcessBookmarks(
					SimpleBookmark.GetBookmark(reader),
					namedDestinations, WorkItem.Start, WorkItem.End, 1 - WorkItem.Start);

				if (bookmarks != null)
					copier.Outlines = bookmarks;

				PdfPageRearranger.AddPages(reader, copier, WorkItem.Start, WorkItem.End);
			}
			finally
			{
				SharpHelper.ClosePdf(
					document, copier, output, reader, fs, true);
			}
		}
	}
}
