using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Elegant.Ui;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeltaDex.Tests
{
    /// <summary>
    /// One main window for all tests, built as Program builds it and run on its own UI thread, with
    /// the user's settings and certificate store moved into a folder of the tests' own.
    /// </summary>
    public sealed class App : IDisposable
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "TeltaDexTests" + Guid.NewGuid().ToString("N"));
        public static readonly string Output = Path.Combine(Root, "out");
        public static readonly string Input = Path.Combine(Root, "in");
        internal MainForm Window;
        private readonly Thread _ui;

        public App()
        {
            Directory.CreateDirectory(Output);
            Directory.CreateDirectory(Input);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            // The output folder history makes the tests' folder the default output folder.
            var history = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Global.AppName);
            Directory.CreateDirectory(history);
            File.WriteAllText(Path.Combine(history, "OutputFolderHistory.xml"),
                "<Sellanex><OutputFolderHistory><OutputFolder Default=\"true\">" + Output + "</OutputFolder></OutputFolderHistory></Sellanex>");
            var ready = new ManualResetEvent(false);
            _ui = new Thread(() =>
            {
                Window = Program.CreateMainWindow();
                Window.Load += (sender, e) => ready.Set();
                Application.Run(Window);
            });
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.IsBackground = true;
            _ui.Start();
            ready.WaitOne();
            // The shared open-file dialog starts in the tests' folder, not in the last folder Mono's
            // settings keep, which may have gone.
            Ui(() => ((OpenFileDialog)typeof(FilesSelectorWrapper).GetField("OpenFileDialog", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).InitialDirectory = Input);
        }

        internal T Ui<T>(Func<T> func)
        {
            return (T)Window.Invoke(func);
        }

        internal void Ui(Action action)
        {
            Window.Invoke(action);
        }

        /// <summary>
        /// Makes the page of type T current and empties the grid.
        /// </summary>
        internal T Page<T>() where T : SellanexRibbonPage
        {
            return Ui(() =>
            {
                Window.DataGrid.RemoveAll();
                var page = Window.RibbonBar.TabPages.OfType<T>().Single();
                Window.RibbonBar.CurrentTabPage = page;
                return page;
            });
        }

        internal void Add(params string[] files)
        {
            Ui(() => Window.AddItems(files));
            // The Start and End cells of split rows are filled in the background.
            Thread.Sleep(300);
            Ui(() => { });
        }

        internal object Cell(SellanexGridBase<string>.SellanexGridColumnInfo column, int row)
        {
            return Ui(() => column.GetValueAt(row));
        }

        internal string Notification
        {
            get { return Ui(() => Window.Controls.Find("NotificationText", true)[0].Text); }
        }

        /// <summary>
        /// Presses a command button of the main window.
        /// </summary>
        internal void Press(Command command)
        {
            Ui(() => ((Elegant.Ui.Button)Window.Controls.Find(command.Name, true).Single()).PerformClick());
        }

        /// <summary>
        /// Presses Start and waits until the batch has ended and the window has left busy.
        /// </summary>
        internal void Run()
        {
            Press(ApplicationCommands.Start);
            WaitIdle();
        }

        internal void WaitIdle()
        {
            var end = DateTime.Now.AddSeconds(60);
            while (Ui(() => Window.IsBusy))
            {
                Assert.True(DateTime.Now < end, "the batch did not end");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Each row's status, with the error's message where the row failed.
        /// </summary>
        internal string[] Statuses()
        {
            var grid = Window.DataGrid;
            return Ui(() => Enumerable.Range(1, grid.RowsCount - 1)
                .Select(row => grid.Status.GetValueAt(row) + (grid.Status[row].Tag is SellanexException e ? ": " + e.Message : "")).ToArray());
        }

        /// <summary>
        /// Waits for a modal dialog (a file or folder dialog, a message box) and gives it.
        /// </summary>
        internal Form Dialog()
        {
            var end = DateTime.Now.AddSeconds(30);
            Form dialog;
            while ((dialog = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal))) == null)
            {
                Assert.True(DateTime.Now < end, "no dialog");
                Thread.Sleep(100);
            }
            return dialog;
        }

        /// <summary>
        /// Waits until the call that opened a dialog has returned, so the program has taken the
        /// dialog's answer before the test goes on.
        /// </summary>
        internal void Returned(IAsyncResult opener)
        {
            Assert.True(opener.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "the dialog's caller did not return");
            Window.EndInvoke(opener);
        }

        public void Dispose()
        {
            Ui(() => Window.Close());
        }

        /// <summary>
        /// A PDF of the given pages, each page's text naming the file and the page, and a bookmark on
        /// each page listed in bookmarks.
        /// </summary>
        public static string Pdf(string name, int pages, params int[] bookmarks)
        {
            var path = Path.Combine(Input, name);
            var document = new Document(PageSize.A4);
            var writer = PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
            document.Open();
            for (int i = 1; i <= pages; i++)
            {
                if (i > 1) document.NewPage();
                document.Add(new Paragraph(name + " page " + i));
                if (bookmarks.Contains(i))
                    new PdfOutline(writer.DirectContent.RootOutline, PdfAction.GotoLocalPage(i, new PdfDestination(PdfDestination.FIT), writer), name + " bookmark " + i);
            }
            document.Close();
            return path;
        }

        public static string Text(PdfReader reader, int page)
        {
            return System.Text.Encoding.ASCII.GetString(reader.GetPageContent(page));
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<App>
    {
    }
}
