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

        [Fact]
        public void MergeWritesTheFilesInGridOrderWithTheirBookmarks()
        {
            _app.Page<MergePage>();
            _app.Add(App.Pdf("m1.pdf", 2, 2), App.Pdf("m2.pdf", 3, 1, 3));
            _app.Run();

            var merged = Directory.GetFiles(App.Output, "TeltaDex_merged*.pdf").Single();
            var reader = new PdfReader(merged);
            Assert.Equal(5, reader.NumberOfPages);
            Assert.Contains("m2.pdf page 1", App.Text(reader, 3));
            var marks = SimpleBookmark.GetBookmark(reader).Select(b => b["Title"] + "@" + ((string)b["Page"]).Split(' ')[0]);
            Assert.Equal(new[] { "m1.pdf bookmark 2@2", "m2.pdf bookmark 1@3", "m2.pdf bookmark 3@5" }, marks);
            Assert.Equal("Done", _app.Cell(_app.Window.DataGrid.Status, 2));
        }
    }
}
