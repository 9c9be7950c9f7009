using System;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace TeltaDex
{
	/// <summary>
	/// This class merges the source PDF files into a single PDF file.
	/// </summary>
	sealed class PdfMerger: Actor<ActionItem, object>
	{
		#region PdfMerger member fields
		private String _path;
		private System.IO.FileStream _outputStream;
		private PdfCopy _copyCat;
		private Document _document;
		private System.Collections.Generic.IList<System.util.INullValueDictionary<String, Object>> _bookmarks;
		private int _totalNumOfPages;
		private int _unmergedFiles;
		#endregion

		// Called when this actor is about to work
		protected override void Prepare()
		{
			base.Prepare();

			// output pdf path
			_path = System.IO.Path.Combine(Global.MainWindow.OutputFolder, Properties.Resources.PdfMerger_Merged + Helper.TimeStamp + ".pdf");
			// The stream stays open across all work items and is closed only in OnFinish;
			// OpenWrite does not truncate an existing file, but the time stamp keeps the name new.
			_outputStream = System.IO.File.OpenWrite(_path);

			_bookmarks = new System.Collections.Generic.List<System.util.INullValueDictionary<String, Object>>();
			_totalNumOfPages = 0;
			_unmergedFiles = 0;
		}

		// Called when this actor is working.
		protected override void Work( )
		{
			// Counted until the file's pages are in; the notice tells how many could not be merged.
			_unmergedFiles++;
			Helper.VerifyFile( this.WorkItem.Source );
			
			// try to create output document
			if (_copyCat == null)
			{
				// The document and copier are created lazily on the first item, so a run where
				// every file fails leaves _copyCat null and OnFinish writes the notice instead.
				_document = new Document();
				_copyCat = new PdfCopy(_document, _outputStream);
				_document.Open();
			}

			// merge
			MergePDF();
			_unmergedFiles--;
		}

		private void MergePDF()
		{
			PdfReader reader = null;

			try
			{
				reader = GetReader();
				// Destinations and bookmarks are read before the pages are copied, since AddPages
				// closes the reader in its finally.
				var destinations = PdfPageRearranger.GetNamedDestinations(reader);
				var outlines = SimpleBookmark.GetBookmark(reader);
				int numberOfPages = AddPages(reader);
				// Counted as soon as the pages are in, so later offsets and the empty-result check
				// hold even when this file's bookmarks fail below.
				_totalNumOfPages += numberOfPages;
				var bookmarks = PdfPageRearranger.ProcessBookmarks(
					outlines, 
					destinations, 1, 
					numberOfPages, 
					_totalNumOfPages - numberOfPages);
				
				if (bookmarks != null && bookmarks.Count > 0)
				{
					foreach (var b in bookmarks)
					{
						_bookmarks.Add(b);
					}
				}
			}
			finally
			{
				SharpHelper.ClosePdf(reader, null);
			}
		}

		private PdfReader GetReader()
		{
			using (var stream = System.IO.File.OpenRead(this.WorkItem.Source))
				return new PdfReader(stream);
		}

		private int AddPages(PdfReader reader)
		{
			PdfPageRearranger.AddPages(reader, _copyCat);
			return reader.NumberOfPages;
		}

		// Called to clean up this actor after it work.
		protected override void OnFinish()
		{
			// Outlines must be set before the copier is closed for the bookmarks to be written.
			if (_copyCat != null && _bookmarks != null && _bookmarks.Count > 0)
			{
				_copyCat.Outlines = _bookmarks;
			}

			// With no pages merged, a one-paragraph notice PDF is written to the same stream so
			// the opened result is still a valid document.
			if (_totalNumOfPages == 0)
			{
				// if no pdf with valid page was merged, we create a file which says "can not merge"
				// in place of whatever the copier has already written.
				_outputStream.SetLength(0);
				_document = new Document();
				PdfWriter writer = PdfWriter.GetInstance(_document, _outputStream);
				_document.Open();
				_document.Add(new Paragraph(string.Format(Properties.Resources.PdfMerger_CanNotMergeInfo, _unmergedFiles)));
				SharpHelper.ClosePdf(_document, writer, _outputStream);

				_document = null;
				_outputStream = null;
				_copyCat = null;
			}

			// When the notice branch ran, all three are already null here.
			SharpHelper.ClosePdf(_document, _copyCat, _outputStream);
			   
			_outputStream = null;
			_copyCat = null;
			_document = null;
			_bookmarks = null;

			base.OnFinish();

			// open pdf
			Helper.StartFile(_path);
		}
	}
	
	static class PdfPageRearranger
	{
		private static String GetPageString(
			System.util.INullValueDictionary<String, Object> map,
			System.util.INullValueDictionary<String, String> destinations)
		{
			String page = map.ContainsKey("Page") ? (String)(map["Page"]) : null;
			String named = map.ContainsKey("Named") ? (String)(map["Named"]) : null;
			if (page == null && named!=null)
			{
				// A named destination absent from the dictionary gives null, and the node is kept
				// as it is.
				page = destinations[named];
			}

			return page;
		}

		/// <summary>
		/// Splits a destination such as "3 XYZ 0 792 0" into the page number 3 and leaves page as "
		/// XYZ 0 792 0"; an unparsable number yields 0.
		/// </summary>
		private static int GetPageNo(ref String page)
		{
			int no = 0;
			if (!String.IsNullOrEmpty(page))
			{
				page = page.Trim();
				int index = page.IndexOf(' ');
				if (index < 0)
				{
					int.TryParse(page, out no);
				}
				else
				{
					int.TryParse(page.Substring(0, index), out no);
					page = page.Substring(index);
				}
			}

			return no;
		}

		private static bool CheckHit(System.util.INullValueDictionary<String, Object> map, 
			System.util.INullValueDictionary<String, String> destinations, 
			int from, int to)
		{
			string action = "Action";
			if (!map.ContainsKey(action))
			{
				// Nodes without an action, such as pure grouping entries, are always kept.
				return true;
			}

			bool hit = true;
			if ("GoTo".Equals(map[action]))
			{
				String page = GetPageString(map, destinations);
				if (page != null)
				{
					int pageNo = GetPageNo(ref page);
					if (pageNo < from || pageNo > to)
					{
						hit = false;
					}
				}
			}

			return hit;
		}

		public static System.util.INullValueDictionary<String, String> GetNamedDestinations(
			PdfReader reader)
		{
			var normalDestinations = SimpleNamedDestination.GetNamedDestination(reader, false);
			var remoteDestinations = SimpleNamedDestination.GetNamedDestination(reader, true);
			foreach (var item in remoteDestinations)
			{
				// Add throws ArgumentException when a name occurs in both dictionaries.
				normalDestinations.Add(item.Key, item.Value);
			}

			return normalDestinations;
		}

		private static void ShiftBookmarkNode(ref System.util.INullValueDictionary<String, Object> node,
			System.util.INullValueDictionary<String, String> destinations,
			int shiftOffset)
		{
			String page = GetPageString(node, destinations);
			int pageNo = GetPageNo(ref page);

			// Page 0 means no usable page, so the node is left unchanged.
			if (pageNo == 0)
			{
				// should not go here
				return;
			}

			pageNo += shiftOffset;
			// Rebuilding from the number plus the remaining view text keeps the view; the named
			// reference is dropped because the merged file has no such name.
			node["Page"] = pageNo + page;
			node.Remove("Named");
		}

		public static System.Collections.Generic.IList<System.util.INullValueDictionary<String, Object>> ProcessBookmarks(
			System.Collections.Generic.IList<System.util.INullValueDictionary<String, Object>> list,
			System.util.INullValueDictionary<String, String> destinations,
			int from, int to, int shiftOffset)
		{

			if (list == null)
			{
				return null;
			}

			int increment = 0;
			for (int i = 0, listCount = list.Count; i < listCount; i++)
			{
				// Removing a node and splicing in its kids changes positions, so increment maps
				// the original index i to its current place in the list.
				int adjustedIndex = i + increment;
				var node = list[adjustedIndex];
				bool hit = CheckHit(node, destinations, from, to);

				var kids = node.ContainsKey("Kids") ? (System.Collections.Generic.IList<System.util.INullValueDictionary<String, Object>>)node["Kids"] : null;
				if (kids != null)
				{
					node["Kids"] = ProcessBookmarks(kids, destinations, from, to, shiftOffset);
				}

				if (!hit)
				{
					list.RemoveAt(adjustedIndex);
					increment--;
					// Children of a dropped node are promoted into its place; they were already
					// processed above, so the loop skips over them.
					if (kids != null && kids.Count > 0)
					{
						int count = adjustedIndex;
						foreach (var item in kids)
						{
							list.Insert(count, item);
							count++;
						}
						increment += kids.Count;
					}
				}
				else
				{
					ShiftBookmarkNode(ref node, destinations, shiftOffset);
				}
			}

			return list;
		}

		public static void AddPages(PdfReader reader, PdfCopy writer, int from, int to)
		{
			try
			{
				int step = from <= to ? 1 : -1;
				// Starting one step before from lets the loop end on to in either direction; from
				// greater than to copies pages in reverse.
				for (int i = from - step; i != to; i += step)
				{
					writer.AddPage(writer.GetImportedPage(reader, i + step));
				}
			}
			finally
			{
				SharpHelper.ClosePdf(reader, null);
			}
		}

		public static void AddPages(PdfReader reader, PdfCopy writer)
		{
			AddPages(reader, writer, 1, reader.NumberOfPages);
		}
		
	}

	/// <summary>
	/// This class represents a MergePDFPage.
	/// </summary>
	class MergePage: ActionPage<ActionItem, Object>
	{
		public override FileFormat SourceFormat { get { return FileFormat.PdfFormat; } }

		public override string ActionName { get { return Properties.Resources.MergePage_ActionName; } }

		protected override void InitializeActor()
		{
			// Initialize the ActorWorker
			Actor = new PdfMerger();
		}

		// Get a work item by index
		protected override ActionItem GetIthActionItem(SellanexGrid grid, int i)
		{
			ActionItem item = new ActionItem();
			item.Source = (string)grid.Source.GetValueAt(i);
			return item;
		}
	}
}
