using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Elegant.Ui;
using iTextSharp.text.pdf;
using SourceGrid;
using TeltaDex.Properties;
using Xunit;
using ComboBox = System.Windows.Forms.ComboBox;
using Control = System.Windows.Forms.Control;

namespace TeltaDex.Tests
{
    [Collection("App")]
    public class FileListTests
    {
        private readonly App _app;
        private readonly SellanexGrid _grid;

        public FileListTests(App app)
        {
            _app = app;
            _grid = app.Window.DataGrid;
        }

        // Each row as "Id:file name".
        private string Rows()
        {
            return _app.Ui(() => string.Join(" ", Enumerable.Range(1, _grid.RowsCount - 1)
                .Select(row => _grid.Id.GetValueAt(row) + ":" + Path.GetFileName((string)_grid.Source.GetValueAt(row)))));
        }

        private void Select(params int[] rows)
        {
            _app.Ui(() =>
            {
                _grid.Selection.ResetSelection(false);
                foreach (var row in rows)
                    _grid.Selection.SelectRow(row, true);
                if (rows.Length > 0)
                    _grid.Selection.Focus(new Position(rows[0], _grid.Source.Index), false);
            });
        }

        // A key pressed in the grid.
        private void Key(Keys keys)
        {
            var onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            _app.Ui(() => onKeyDown.Invoke(_grid, new object[] { new KeyEventArgs(keys) }));
        }

        private static IEnumerable<Control> All(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
        }

        // Makes the page of the given type current, keeping the grid's rows.
        private void Switch(Type page)
        {
            _app.Ui(() => _app.Window.RibbonBar.CurrentTabPage = _app.Window.RibbonBar.TabPages.Single(tab => tab.GetType() == page));
        }

        [Fact]
        public void TheListIsEditedAndMergedInItsNewOrder()
        {
            var folder = Directory.CreateDirectory(Path.Combine(App.Root, "mixed")).FullName;
            foreach (var i in new[] { 1, 2, 3 })
                File.Copy(App.Pdf("list" + i + ".pdf", 1), Path.Combine(folder, "list" + i + ".pdf"));
            File.WriteAllText(Path.Combine(folder, "list.txt"), "not a pdf");
            var fourth = App.Pdf("list4.pdf", 1);
            _app.Page<MergePage>();
            PickFolder(_app.Window.BeginInvoke(new Action(() => _app.Press(ApplicationCommands.AddFolder))), folder);
            // The folder's files come in the file system's order.
            var names = Rows().Split(' ').Select(row => row.Split(':')[1]).ToArray();
            Assert.Equal(new[] { "list1.pdf", "list2.pdf", "list3.pdf" }, names.OrderBy(name => name));
            var addFiles = _app.Window.BeginInvoke(new Action(() => _app.Press(ApplicationCommands.AddFiles)));
            var dialog = _app.Dialog();
            _app.Ui(() =>
            {
                dialog.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = fourth;
                dialog.AcceptButton.PerformClick();
            });
            _app.Returned(addFiles);
            _app.Add(Path.Combine(folder, names[0]));
            Assert.Equal("1:" + names[0] + " 2:" + names[1] + " 3:" + names[2] + " 4:list4.pdf", Rows());

            Select(2);
            Key(Keys.Control | Keys.A);
            Assert.Equal(new[] { 1, 2, 3, 4 }, _app.Ui(() => _grid.Selection.GetSelectionRegion().GetRowsIndex()));
            Select(4);
            _app.Press(ApplicationCommands.MoveUp);
            Select(1);
            _app.Press(ApplicationCommands.RemoveSelection);
            Select(3);
            Key(Keys.Delete);
            Assert.Equal("1:" + names[1] + " 2:list4.pdf", Rows());

            var before = Directory.GetFiles(App.Output);
            _app.Run();
            var merged = Directory.GetFiles(App.Output).Except(before).Single();
            var reader = new PdfReader(merged);
            Assert.Equal(2, reader.NumberOfPages);
            Assert.Contains(names[1] + " page 1", App.Text(reader, 1));
            Assert.Contains("list4.pdf page 1", App.Text(reader, 2));
            reader.Close();
            // Other tests look for their own merged file in the output folder.
            File.Delete(merged);
        }

        [Theory]
        [InlineData(new int[0], false, false, false)]
        [InlineData(new[] { 1 }, false, true, true)]
        [InlineData(new[] { 3 }, true, false, true)]
        [InlineData(new[] { 1, 3 }, true, true, true)]
        [InlineData(new[] { 1, 2, 3 }, false, false, true)]
        public void MoveAndRemoveAreEnabledOnlyWhenTheyCanAct(int[] rows, bool up, bool down, bool remove)
        {
            _app.Page<MergePage>();
            // App.Pdf leaves its file open, so the files are made once.
            _app.Add(Enumerable.Range(1, 3).Select(i => Path.Combine(App.Input, "move" + i + ".pdf"))
                .Select(file => File.Exists(file) ? file : App.Pdf(Path.GetFileName(file), 1)).ToArray());
            Select(rows);
            Assert.Equal(new[] { up, down, remove }, new[] { ApplicationCommands.MoveUp, ApplicationCommands.MoveDown, ApplicationCommands.RemoveSelection }.Select(command => command.Enabled));
        }

        [Theory]
        [InlineData(typeof(MergePage), "a.pdf a.pdf b.png c.txt gone.pdf", "1:a.pdf")]
        [InlineData(typeof(SplitPage), "a.pdf a.pdf b.png", "1:a.pdf 2:a.pdf")]
        [InlineData(typeof(ImageToPdfPage), "a.pdf b.png b.png c.txt", "1:b.png")]
        public void OnlyFilesTheTabAcceptsAreAddedAndRepeatsOnlyWhereAllowed(Type page, string names, string rows)
        {
            var folder = Path.Combine(App.Input, "accept");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
                File.Copy(App.Pdf("accept.pdf", 1), Path.Combine(folder, "a.pdf"));
                using (var image = new Bitmap(8, 8))
                    image.Save(Path.Combine(folder, "b.png"), ImageFormat.Png);
                File.WriteAllText(Path.Combine(folder, "c.txt"), "text");
            }
            _app.Page<MergePage>();
            Switch(page);
            _app.Add(names.Split(' ').Select(name => Path.Combine(folder, name)).ToArray());
            Assert.Equal(rows, Rows());
        }

        [Fact]
        public void SwitchingTabsKeepsSwapsOrDropsRowsAndShowsTheTabsColumns()
        {
            var broken = Path.Combine(App.Input, "broken.png");
            File.WriteAllText(broken, "not an image");
            var image = Path.Combine(App.Input, "swap.png");
            using (var bitmap = new Bitmap(40, 20))
                bitmap.Save(image, ImageFormat.Png);
            _app.Page<ImageToPdfPage>();
            _app.Add(broken, image);
            _app.Run();

            // The broken image has no output and goes; the other row becomes its PDF and is renumbered.
            Switch(typeof(DecryptPage));
            Assert.Equal("1:swap.pdf", Rows());
            Assert.Equal(1, new PdfReader((string)_app.Cell(_grid.Source, 1)).NumberOfPages);
            Func<bool[]> columns = () => _app.Ui(() => new[] { _grid.Destination.Visible, _grid.Start.Visible, _grid.End.Visible });
            Assert.Equal(new[] { true, false, false }, columns());
            Switch(typeof(SplitPage));
            Assert.Equal(new[] { true, true, true }, columns());
            Switch(typeof(MergePage));
            Assert.Equal(new[] { false, false, false }, columns());
            Assert.Equal("1:swap.pdf", Rows());
            Switch(typeof(ImageToPdfPage));
            Assert.Equal("", Rows());
        }

        [Fact]
        public async Task RowsMovedBeforeTheirPagesAreCountedLeaveTheWindowWorking()
        {
            _app.Page<SplitPage>();
            var files = new[] { App.Pdf("early1.pdf", 2), App.Pdf("early2.pdf", 3) };
            _app.Ui(() =>
            {
                _app.Window.AddItems(files);
                _grid.Selection.SelectRow(1, true);
                _grid.MoveDownSelection();
            });
            var answer = Task.Run(() => _app.Ui(() => _grid.RowsCount));
            Assert.Same(answer, await Task.WhenAny(answer, Task.Delay(5000)));
        }

        [Fact]
        public void TheChosenOutputFolderTakesTheOutputsAndComesBackAtTheNextStart()
        {
            var folder = Directory.CreateDirectory(Path.Combine(App.Root, "chosen")).FullName;
            var dropDown = _app.Ui(() => All(_app.Window).OfType<OutputFolderHistoryDropDown>().Single());
            try
            {
                PickFolder(_app.Window.BeginInvoke(new Action(dropDown.PerformClick)), folder);
                Assert.Equal(folder, _app.Ui(() => _app.Window.OutputFolder));

                _app.Page<MergePage>();
                _app.Add(App.Pdf("chosen.pdf", 1));
                _app.Run();
                var reader = new PdfReader(Directory.GetFiles(folder).Single());
                Assert.Contains("chosen.pdf page 1", App.Text(reader, 1));
                reader.Close();

                // The next start reads the history the window saves when it closes.
                _app.Ui(() => _app.Window.Save());
                Assert.Equal(folder, _app.Ui(() => new OutputFolderHistoryDropDown().DefaultOutputFolder));
            }
            finally
            {
                // A click in the menu makes the tests' folder the default again.
                _app.Ui(() =>
                {
                    dropDown.IsPopupOpen = true;
                    ((PopupMenu)dropDown.Popup).Items.OfType<ToggleButton>().Single(button => button.Text == App.Output).PerformClick();
                    _app.Window.Save();
                });
            }
            Assert.Equal(App.Output, _app.Ui(() => _app.Window.OutputFolder));
        }

        [Fact]
        public void AddFolderWithNoFolderChosenAddsNothing()
        {
            _app.Page<MergePage>();
            var addFolder = _app.Window.BeginInvoke(new Action(() => _app.Press(ApplicationCommands.AddFolder)));
            var dialog = _app.Dialog();
            _app.Ui(() => ((IButtonControl)dialog.AcceptButton).PerformClick());
            _app.Returned(addFolder);
            Assert.Equal("", Rows());
        }

        // Opens the tree of the Browse For Folder dialog down to folder, presses OK and waits until
        // the call that opened the dialog has returned.
        private void PickFolder(IAsyncResult opened, string folder)
        {
            var dialog = _app.Dialog();
            _app.Ui(() =>
            {
                var tree = dialog.Controls.OfType<TreeView>().Single();
                var nodes = tree.Nodes;
                TreeNode node;
                do
                {
                    // Desktop, then My Computer, then each folder on the way.
                    node = nodes.Cast<TreeNode>().First(n => n.Tag as string == "Desktop://" || n.Tag as string == "MyComputer://"
                        || folder == (string)n.Tag || folder.StartsWith(((string)n.Tag).TrimEnd('/') + "/"));
                    node.Expand();
                    nodes = node.Nodes;
                } while ((string)node.Tag != folder);
                tree.SelectedNode = node;
                ((IButtonControl)dialog.AcceptButton).PerformClick();
            });
            _app.Returned(opened);
        }

        [Fact]
        public void TheHistoryDropsFoldersThatHaveGone()
        {
            var kept = Directory.CreateDirectory(Path.Combine(App.Root, "kept")).FullName;
            var later = Directory.CreateDirectory(Path.Combine(App.Root, "later")).FullName;
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Global.AppName, "OutputFolderHistory.xml");
            var saved = File.ReadAllText(file);
            try
            {
                File.WriteAllText(file, "<Sellanex><OutputFolderHistory><OutputFolder Default=\"true\">" + kept + "</OutputFolder><OutputFolder>"
                    + Path.Combine(App.Root, "gone") + "</OutputFolder><OutputFolder>" + later + "</OutputFolder></OutputFolderHistory></Sellanex>");
                _app.Ui(() =>
                {
                    var history = new OutputFolderHistoryDropDown();
                    Assert.Equal(kept, history.DefaultOutputFolder);
                    var items = ((PopupMenu)history.Popup).Items;
                    Assert.Equal(new[] { kept, later }, items.Select(button => button.Text));

                    Directory.Delete(later);
                    ((ToggleButton)items[1]).PerformClick();
                    Assert.Equal(kept, history.DefaultOutputFolder);
                    Assert.Contains(later, _app.Notification);
                    Directory.Delete(kept);
                    Assert.Equal(Helper.MyDocuments, history.DefaultOutputFolder);
                    Assert.Contains(Resources.OutputFolderHistoryDropDown_FolderDoesNotExist, _app.Notification);
                    history.Save();
                });
                Assert.Equal(new[] { Helper.MyDocuments + " true" },
                    XDocument.Load(file).Descendants("OutputFolder").Select(entry => entry.Value + " " + (string)entry.Attribute("Default")));
            }
            finally
            {
                // The window's own history is read from the same file.
                File.WriteAllText(file, saved);
            }
        }
    }
}
