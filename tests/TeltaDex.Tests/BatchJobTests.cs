/*
 * Drives each batch operation (decrypt, merge, split, burst, image to PDF, stop) end to end
 * through the one shared App window. Each test makes its ribbon page current, which empties the
 * grid, and writes its inputs into App.Input. It then adds them as rows, presses Start and checks
 * the rows' statuses and the PDFs written to App.Output, read back with iTextSharp. All tests
 * share that window and output folder and run one at a time, so an output that another test
 * searches for by pattern must be deleted.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Xunit;

namespace TeltaDex.Tests
{
    [Collection("App")]
    public class BatchJobTests
    {
        private readonly App _app;

        public BatchJobTests(App app)
        {
            _app = app;
        }

        private SellanexGrid Grid
        {
            get { return _app.Window.DataGrid; }
        }

        /// <summary>
        /// Gives each top-level bookmark as "title@page". The "Page" entry holds the page number
        /// followed by more words, so only its first word is kept. A file with no bookmarks gives
        /// an empty array.
        /// </summary>
        private static string[] Bookmarks(PdfReader reader)
        {
            var marks = SimpleBookmark.GetBookmark(reader);
            return marks == null ? new string[0] : marks.Select(b => b["Title"] + "@" + ((string)b["Page"]).Split(' ')[0]).ToArray();
        }

        /// <summary>
        /// Writes a two-page PDF as plain_&lt;name&gt;, then stamps it into &lt;name&gt; with the
        /// user password "open", the given owner password and printing allowed. The decrypt page
        /// can only open it with the matching owner password.
        /// </summary>
        private static string Encrypted(string name, string ownerPassword)
        {
            var path = Path.Combine(App.Input, name);
            var reader = new PdfReader(App.Pdf("plain_" + name, 2));
            using (var output = new FileStream(path, FileMode.Create))
            {
                var stamper = new PdfStamper(reader, output);
                stamper.SetEncryption(true, "open", ownerPassword, PdfWriter.AllowPrinting);
                stamper.Close();
            }
            return path;
        }

        [Fact]
        public void DecryptWithTheOwnerPasswordLeavesAWrongOneAsThatRowsError()
        {
            var page = _app.Page<DecryptPage>();
            // d2 has an owner password other than the one typed below, so only row 2 should fail.
            _app.Add(Encrypted("d1.pdf", "owner"), Encrypted("d2.pdf", "other"), Encrypted("d3.pdf", "owner"));
            _app.Ui(() => page.Controls.Find("OwnerPassword", true)[0].Text = "owner");
            _app.Run();

            Assert.Equal(new object[] { "Done", "Error", "Done" }, new[] { 1, 2, 3 }.Select(row => _app.Cell(Grid.Status, row)));
            var error = _app.Ui(() => (SellanexException)Grid.Status[2].Tag);
            // Only the prefix is checked: the resource message, then a line giving a possible
            // cause.
            Assert.StartsWith("Error: " + Properties.Resources.Error_InvalidOwnerPassword + "\r\nPossible cause: ", error.ToString());
            var reader = new PdfReader(Path.Combine(App.Output, "d1_decrypted.pdf"));
            Assert.False(reader.IsEncrypted());
            // The page text still names plain_d1.pdf, because the encrypted file's content was
            // copied from that plain file.
            Assert.Contains("plain_d1.pdf page 2", App.Text(reader, 2));
        }

        [Fact]
        public void MergeWritesTheFilesInGridOrderWithTheirBookmarksAndSkipsAnUnreadableOne()
        {
            _app.Page<MergePage>();
            var bad = Path.Combine(App.Input, "bad.pdf");
            File.WriteAllText(bad, "not a pdf");
            // m1 has a bookmark on its page 2, and m2 on its pages 1 and 3. Merged, 2 + 3 = 5
            // pages, and m2's pages start at 3, so its bookmarks move to pages 3 and 5.
            _app.Add(App.Pdf("m1.pdf", 2, 2), bad, App.Pdf("m2.pdf", 3, 1, 3));
            _app.Run();

            Assert.Equal("Error", _app.Cell(Grid.Status, 2));
            var reader = new PdfReader(Directory.GetFiles(App.Output, "TeltaDex_merged*.pdf").Single());
            Assert.Equal(5, reader.NumberOfPages);
            Assert.Contains("m2.pdf page 1", App.Text(reader, 3));
            Assert.Equal(new[] { "m1.pdf bookmark 2@2", "m2.pdf bookmark 1@3", "m2.pdf bookmark 3@5" }, Bookmarks(reader));
        }

        [Fact]
        public void MergeOfNoReadableFileWritesANoticeWithTheirNumber()
        {
            _app.Page<MergePage>();
            var bad = new[] { "bad1.pdf", "bad2.pdf" }.Select(name => Path.Combine(App.Input, name)).ToArray();
            foreach (var file in bad) File.WriteAllText(file, "not a pdf");
            var before = Directory.GetFiles(App.Output);
            _app.Add(bad);
            _app.Run();

            // The notice is found as the one file new to the output folder, since its name is not
            // checked.
            var notice = Directory.GetFiles(App.Output).Except(before).Single();
            var reader = new PdfReader(notice);
            // The parentheses are escaped because the text sits in a PDF string literal of the raw
            // content stream.
            Assert.Contains(@"(2 file\(s\) can not be add.)", App.Text(reader, 1));
            reader.Close();
            // The other merge tests look for their own output.
            File.Delete(notice);
        }

        [Fact]
        public void SplitCopiesEachRowsRangeAndASecondRowOfAFileContinuesAfterTheFirst()
        {
            _app.Page<SplitPage>();
            var source = App.Pdf("s.pdf", 5, 1, 3, 5);
            _app.Add(source);
            // A newly added row spans the whole file, here pages 1 to 5.
            Assert.Equal(new object[] { 1, 5 }, new[] { _app.Cell(Grid.Start, 1), _app.Cell(Grid.End, 1) });
            // Ending row 1 at page 3 makes the next row of the same file start at page 4.
            _app.Ui(() => Grid.End.SetValueAt(1, 3));
            _app.Add(source);
            Assert.Equal(new object[] { 4, 5 }, new[] { _app.Cell(Grid.Start, 2), _app.Cell(Grid.End, 2) });
            // Row 1 now copies pages 2–3 and row 2 copies pages 4–5. Bookmark 1 falls outside both
            // ranges and is not checked for.
            _app.Ui(() => Grid.Start.SetValueAt(1, 2));
            _app.Run();

            Assert.Equal(new[] { "Done", "Done" }, _app.Statuses());
            var first = new PdfReader(Path.Combine(App.Output, "s.pdf"));
            Assert.Equal(2, first.NumberOfPages);
            Assert.Contains("s.pdf page 2", App.Text(first, 1));
            Assert.Equal(new[] { "s.pdf bookmark 3@2" }, Bookmarks(first));
            // The second output of the same source name gets " (1)" added.
            var second = new PdfReader(Path.Combine(App.Output, "s (1).pdf"));
            Assert.Equal(2, second.NumberOfPages);
            Assert.Equal(new[] { "s.pdf bookmark 5@2" }, Bookmarks(second));
        }

        [Fact]
        public void BurstWritesEachPageToItsOwnFileInANewFolder()
        {
            _app.Page<BurstPage>();
            _app.Add(App.Pdf("b.pdf", 3));
            _app.Run();

            var folder = Directory.GetDirectories(App.Output, "b.Bursted*").Single();
            Assert.Equal(new[] { "b_page_1.pdf", "b_page_2.pdf", "b_page_3.pdf" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Contains("b.pdf page 2", App.Text(new PdfReader(Path.Combine(folder, "b_page_2.pdf")), 1));
        }

        [Fact]
        public void ImagesBecomePdfsWithAPageAFrameAndAnUnreadableImageIsAnError()
        {
            _app.Page<ImageToPdfPage>();
            var png = Path.Combine(App.Input, "red.png");
            // A 144 × 72 bitmap, so its page should be twice as wide as tall.
            new Bitmap(144, 72).Save(png, ImageFormat.Png);
            var tiff = Path.Combine(App.Input, "two.tif");
            File.Copy(Path.Combine("Data", "two.tif"), tiff, true);
            var broken = Path.Combine(App.Input, "broken.jpg");
            File.WriteAllText(broken, "not an image");
            // Only three rows are checked below (the PNG, the TIFF and the broken JPEG), so the
            // PDF among these files is expected to take no row.
            _app.Add(png, Path.Combine(App.Input, "m1.pdf"), tiff, broken);
            _app.Run();

            Assert.Equal(new object[] { "Done", "Done", "Error" }, new[] { 1, 2, 3 }.Select(row => _app.Cell(Grid.Status, row)));
            var image = new PdfReader(Path.Combine(App.Output, "red.pdf"));
            Assert.Equal(2.0, image.GetPageSize(1).Width / image.GetPageSize(1).Height, 2);
            var pages = new PdfReader(Path.Combine(App.Output, "two.pdf"));
            Assert.Equal(2, pages.NumberOfPages);
            Assert.Equal(0.5, pages.GetPageSize(2).Width / pages.GetPageSize(2).Height, 2);
        }

        [Fact]
        public void StopLeavesTheRestUndoneAndReportsTheCancel()
        {
            _app.Page<BurstPage>();
            _app.Add(App.Pdf("c1.pdf", 1), App.Pdf("c2.pdf", 1), App.Pdf("c3.pdf", 1));
            // Both presses run in one call on the UI thread, so Stop lands before the batch can
            // reach row 3.
            _app.Ui(() => { _app.Press(ApplicationCommands.Start); _app.Press(ApplicationCommands.Stop); });
            _app.WaitIdle();

            Assert.Equal("Idle", _app.Cell(Grid.Status, 3));
            Assert.EndsWith(Properties.Resources.ActionCancelled, _app.Notification);
        }
    }
}
