using System.Linq;
using Xunit;

namespace TeltaDex.Tests
{
    [Collection("App")]
    public class MainWindowTests
    {
        private readonly App _app;

        public MainWindowTests(App app)
        {
            _app = app;
        }

        [Fact]
        public void HasATabForEachPageAndAddsAPdfAsAnIdleRow()
        {
            var pages = _app.Ui(() => _app.Window.RibbonBar.TabPages.Select(page => page.GetType().Name).ToArray());
            Assert.Equal(new[] { "EncryptPage", "DecryptPage", "SignPage", "MergePage", "SplitPage", "BurstPage", "ImageToPdfPage", "TextWatermarkPage", "ImageWatermarkPage" }, pages);

            _app.Page<MergePage>();
            _app.Add(App.Pdf("one.pdf", 2));
            var grid = _app.Window.DataGrid;
            Assert.Equal(2, _app.Ui(() => grid.RowsCount));
            Assert.Equal("Idle", _app.Cell(grid.Status, 1));
        }
    }
}
