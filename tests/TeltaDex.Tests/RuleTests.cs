/*
 * Checks helpers the tool relies on, each in its own test. These cover bookmark pruning and
 * renumbering when a page range is taken out, extension matching and open-dialog filter strings,
 * the size read from a page's boxes and rotation, and moving and deleting selected grid rows.
 * Bookmarks are built as iTextSharp-style dictionaries by a small builder. The box test writes its
 * own PDF with a stamper before reading it back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.util;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;
using Bookmark = System.util.INullValueDictionary<string, object>;

namespace TeltaDex.Tests
{
    [Collection("App")]
    public class RuleTests
    {
        private readonly App _app;

        public RuleTests(App app)
        {
            _app = app;
        }

        /// <summary>
        /// Builds a bookmark with a Title. When a page is given, it adds a GoTo action whose target
        /// goes under "Named" if it starts with "n" and under "Page" otherwise. Kids are stored as
        /// a list under "Kids" only when there are any. For example, Mark("F", "n5") gets Named =
        /// "n5" and no Page.
        /// </summary>
        private static Bookmark Mark(string title, string page, params Bookmark[] kids)
        {
            var mark = new NullValueDictionary<string, object> { ["Title"] = title };
            if (page != null)
            {
                mark["Action"] = "GoTo";
                mark[page.StartsWith("n") ? "Named" : "Page"] = page;
            }
            if (kids.Length > 0)
                mark["Kids"] = kids.ToList();
            return mark;
        }

        [Fact]
        public void BookmarksOutsideTheRangeGoTheirKidsMoveUpAndPagesShift()
        {
            var list = new List<Bookmark>
            {
                Mark("A", "1 Fit"), Mark("B", "4 Fit", Mark("C", "2 XYZ 0 792 0"), Mark("D", "3 Fit")),
                Mark("E", null), Mark("F", "n5"), Mark("G", "n3")
            };
            // Named targets resolve through this map, so n5 means page 5 and n3 page 3.
            var destinations = new NullValueDictionary<string, string> { ["n5"] = "5 Fit", ["n3"] = "3 Fit" };

            // Trace with 2, 3 and -1: A on page 1 and F via n5 fall outside 2–3 and are dropped. B
            // on page 4 is dropped, but its kids C and D rise to the top level. Every kept page
            // drops by one, so C becomes 1 and D becomes 2. E has no page and stays. G resolves n3
            // to page 3 and becomes 2.
            var result = PdfPageRearranger.ProcessBookmarks(list, destinations, 2, 3, -1);

            Assert.Equal(new[] { "C:1 XYZ 0 792 0", "D:2 Fit", "E:", "G:2 Fit" }, result.Select(m => m["Title"] + ":" + m["Page"]));
            // G's named target is replaced by a plain page number rather than kept beside it.
            Assert.False(result.Last().ContainsKey("Named"));
        }

        [Fact]
        public void FileFormatsMatchByExtensionAndBuildDialogFilters()
        {
            // Matching ignores case and the folder part, so B.JPG counts as an image.
            Assert.True(FileFormat.Images.IsOneOf("a/B.JPG"));
            Assert.False(FileFormat.Images.IsOneOf("a/b.pdf"));
            Assert.False(FileFormat.PdfFormat.IsOneOf(App.Input));
            Assert.Equal(".tif", FileFormat.TiffImage.Extension);
            Assert.Equal(new[] { "*.tif" }, FileFormat.TiffImage.Wildcards);
            // A merged filter is the single filters joined by "|", in the order given.
            Assert.Equal(FileFormat.PdfFormat.SimpleFilterString + "|" + FileFormat.ZipFiles.SimpleFilterString,
                FileFormat.MergeFilterString(new[] { FileFormat.PdfFormat, FileFormat.ZipFiles }));
            Assert.Equal("PDF Files (*.pdf)|*.pdf", FileFormat.PdfFormat.SimpleFilterString);
        }

        [Fact]
        public void ThePageSizeIsTheFirstBoxPresentTurnedByTheRotation()
        {
            var path = Path.Combine(App.Input, "boxes.pdf");
            using (var output = new FileStream(path, FileMode.Create))
            {
                var stamper = new PdfStamper(new PdfReader(App.Pdf("plainboxes.pdf", 2)), output);
                var first = stamper.Reader.GetPageN(1);
                // Page 1 has a 300 by 500 crop box turned by /Rotate 90, so it should read as 500
                // wide and 300 high.
                first.Put(PdfName.Cropbox, new PdfArray(new float[] { 10, 20, 310, 520 }));
                first.Put(PdfName.Rotate, new PdfNumber(90));
                var second = stamper.Reader.GetPageN(2);
                second.Put(PdfName.Cropbox, new PdfArray(new float[] { 0, 0, 100, 100 }));
                // Page 2 has both a crop box and an art box whose corners are given upper-right
                // first. The result is the art box, with its corners put in order as 0,0 to 50,60.
                second.Put(PdfName.Artbox, new PdfArray(new float[] { 50, 60, 0, 0 }));
                // Closing the stamper writes boxes.pdf, which has to happen before the reader
                // below opens it.
                stamper.Close();
            }
            var reader = new PdfReader(path);

            var rotated = SharpHelper.GetActualPageSize(reader, 1);
            Assert.Equal(new[] { 500f, 300f }, new[] { rotated.Width, rotated.Height });
            var art = SharpHelper.GetActualPageSize(reader, 2);
            Assert.Equal(new[] { 0f, 0f, 50f, 60f }, new[] { art.Left, art.Bottom, art.Width, art.Height });
            // Page 3 is past the end of the two-page file and gives a zero width.
            Assert.Equal(0f, SharpHelper.GetActualPageSize(reader, 3).Width);
        }

        [Fact]
        public void SelectedRowsMoveAndAreRemovedAndTheIdsFollow()
        {
            _app.Page<MergePage>();
            _app.Add(App.Pdf("r1.pdf", 1), App.Pdf("r2.pdf", 1), App.Pdf("r3.pdf", 1), App.Pdf("r4.pdf", 1));
            var grid = _app.Window.DataGrid;
            // Lists rows from 1, skipping row 0, as the Id followed by the file name, e.g.
            // "1r2.pdf".
            string[] Rows() => _app.Ui(() => Enumerable.Range(1, grid.RowsCount - 1)
                .Select(row => grid.Id.GetValueAt(row) + Path.GetFileName((string)grid.Source.GetValueAt(row))).ToArray());

            // Selects r2 and r3, which sit at rows 2 and 3.
            _app.Ui(() => { grid.Selection.SelectRow(2, true); grid.Selection.SelectRow(3, true); });
            // Both rows move up together past r1, while the Id column stays numbered 1 to 4 by
            // position rather than travelling with the file.
            _app.Press(ApplicationCommands.MoveUp);
            Assert.Equal(new[] { "1r2.pdf", "2r3.pdf", "3r1.pdf", "4r4.pdf" }, Rows());
            // The selection now starts at row 1, so it cannot move up further.
            Assert.False(_app.Ui(() => grid.CanSelectionMoveUp));
            _app.Press(ApplicationCommands.MoveDown);
            // Two moves down take the pair from rows 1–2 to rows 3–4, the bottom of the grid.
            _app.Press(ApplicationCommands.MoveDown);
            Assert.Equal(new[] { "1r1.pdf", "2r4.pdf", "3r2.pdf", "4r3.pdf" }, Rows());
            Assert.False(_app.Ui(() => grid.CanSelectionMoveDown));
            _app.Press(ApplicationCommands.RemoveSelection);
            Assert.Equal(new[] { "1r1.pdf", "2r4.pdf" }, Rows());
            // Both selected rows are deleted, the remaining ids close up to 1 and 2, and the
            // remove command is then disabled.
            Assert.False(_app.Ui(() => ApplicationCommands.RemoveSelection.Enabled));
        }
    }
}
