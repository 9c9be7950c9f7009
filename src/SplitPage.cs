/*
 * Configures the split action page: extra destination and page-range columns, a PdfSplitter actor,
 * and one SplitItem per grid row.
 */
using System;
using System.IO;
using Elegant.Ui;

namespace TeltaDex
{
	class SplitPage : ActionPage<SplitItem, object>
	{
		public override string ActionName
		{
			get { return Properties.Resources.Splitting; }
		}

		public override bool AllowRedundancy
		{
			get { return true; }
		}

		public SplitPage()
		{
			VisibleColumns.Add(Global.Grid.Destination);
			VisibleColumns.Add(Global.Grid.Start);
			VisibleColumns.Add(Global.Grid.End);
		}

		protected override void InitializeActor()
		{
			Actor = new PdfSplitter();
		}


		protected override SplitItem GetIthActionItem(SellanexGrid grid, int i)
		{
			// Destination cells are joined onto the output folder; Start and End cells are parsed
			// via ToString, so non-numeric values throw FormatException.
			return new SplitItem()
			{
				Source = (string)grid.Source.GetValueAt(i),
				Destination = Path.Combine(Global.MainWindow.OutputFolder, (String)grid.Destination.GetValueAt(i)),
				Start = int.Parse(grid.Start.GetValueAt(i).ToString()),
				End = int.Parse(grid.End.GetValueAt(i).ToString())
			};
		}
	}
}
