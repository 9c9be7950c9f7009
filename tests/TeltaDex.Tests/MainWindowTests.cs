/*
 * Drives the running application's main window through the shared App fixture to check three
 * things: the ribbon's tab order, how an added PDF appears in the grid, and that the home-page
 * button starts the system URL opener. Every read or action on controls goes through _app.Ui. The
 * second test changes PATH for its run and puts it back afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TeltaDex.Properties;
using Xunit;

namespace TeltaDex.Tests
{
    /// <summary>
    /// xUnit gives every test class in the "App" collection the same App instance through the
    /// constructor and does not run those classes in parallel with each other.
    /// </summary>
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
            // The count includes row 0, which holds no file, so the added file sits at row 1 and
            // starts out Idle.
            Assert.Equal(2, _app.Ui(() => grid.RowsCount));
            Assert.Equal("Idle", _app.Cell(grid.Status, 1));
        }

        [Fact]
        public void HomePageIsHandedToXdgOpen()
        {
            // An xdg-open of the test's own, first on PATH, writes the number of its arguments and the first.
            var bin = Directory.CreateDirectory(Path.Combine(App.Root, "bin")).FullName;
            var said = Path.Combine(bin, "said");
            // Writing to a .tmp file and then renaming it makes "said" appear only once it is
            // complete, so the polling loop never reads a half-written line.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$#:$1\" > " + said + ".tmp && mv " + said + ".tmp " + said + "\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                _app.Ui(() => ((Elegant.Ui.Button)_app.Window.Controls.Find(Resources.MainForm_HomePage, true).Single()).PerformClick());
                // Polls every 100 ms for up to 30 seconds because the opener runs as a separate
                // process.
                var end = DateTime.Now.AddSeconds(30);
                while (!File.Exists(said))
                {
                    Assert.True(DateTime.Now < end, "xdg-open was not started");
                    Thread.Sleep(100);
                }
                // The "1:" prefix checks that exactly one argument, the home page URL, was passed.
                Assert.Equal("1:" + Global.HomePageUrl, File.ReadAllText(said).Trim());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
