using System;
using System.IO;
using System.Linq;
using System.Text;
using Elegant.Ui;
using iTextSharp.text.pdf;
using Xunit;

namespace TeltaDex.Tests
{
    [Collection("App")]
    public class EncryptTests
    {
        private const int AllBits = PdfWriter.ALLOW_PRINTING | PdfWriter.ALLOW_MODIFY_CONTENTS | PdfWriter.ALLOW_COPY | PdfWriter.ALLOW_MODIFY_ANNOTATIONS |
                                    PdfWriter.ALLOW_FILL_IN | PdfWriter.ALLOW_SCREENREADERS | PdfWriter.ALLOW_ASSEMBLY;
        private readonly App _app;

        public EncryptTests(App app)
        {
            _app = app;
        }

        /// <summary>
        /// Runs the Encrypt tab with Password Security, open password "open" and owner password "owner",
        /// after setup has set the page's other controls (found by name); returns the outputs.
        /// </summary>
        private string[] Encrypt(Action<Func<string, System.Windows.Forms.Control>> setup, params string[] files)
        {
            var page = _app.Page<EncryptPage>();
            Func<string, System.Windows.Forms.Control> find = name => page.Controls.Find(name, true).Single();
            _app.Ui(() =>
            {
                ((RadioButton)find("PasswordSecurity")).PerformClick();
                find("OwnerPassword").Text = "owner";
                find("_openPassword").Text = "open";
                setup(find);
            });
            var outputs = files.Select(file => Path.Combine(App.Output, Path.GetFileNameWithoutExtension(file) + "_encrypted.pdf")).ToArray();
            foreach (var output in outputs) File.Delete(output);
            _app.Add(files);
            _app.Run();
            return outputs;
        }

        private static int Permissions(string file)
        {
            return new PdfReader(file, Encoding.ASCII.GetBytes("open")).Permissions & AllBits;
        }

        [Fact]
        public void EncryptsEachPdfForItsOpenAndOwnerPasswordsWithTheChosenPermissions()
        {
            var outputs = Encrypt(find =>
            {
                ((ComboBox)find("_print")).SelectedIndex = 1;
                ((ComboBox)find("_changes")).SelectedIndex = 2;
                ((CheckBox)find("_allowCopy")).Checked = true;
                ((CheckBox)find("_allowScreenReaders")).Checked = false;
            }, App.Pdf("e1.pdf", 2), App.Pdf("e2.pdf", 3));

            for (int i = 0; i < 2; i++)
            {
                Assert.Throws<BadPasswordException>(() => new PdfReader(outputs[i]));
                var user = new PdfReader(outputs[i], Encoding.ASCII.GetBytes("open"));
                Assert.False(user.IsOpenedWithFullPermissions);
                Assert.Equal(PdfWriter.ALLOW_DEGRADED_PRINTING | PdfWriter.ALLOW_FILL_IN | PdfWriter.ALLOW_COPY, user.Permissions & AllBits);
                var owner = new PdfReader(outputs[i], Encoding.ASCII.GetBytes("owner"));
                Assert.True(owner.IsOpenedWithFullPermissions);
                Assert.Equal(2 + i, owner.NumberOfPages);
                Assert.Contains("e" + (i + 1) + ".pdf page 1", App.Text(owner, 1));
            }
            Assert.Equal("Done", _app.Cell(_app.Window.DataGrid.Status, 2));
        }

        [Theory]
        [InlineData(0, 0, false, false, 0)]
        [InlineData(1, 1, true, false, PdfWriter.ALLOW_DEGRADED_PRINTING | PdfWriter.ALLOW_ASSEMBLY | PdfWriter.ALLOW_COPY)]
        [InlineData(2, 2, false, true, PdfWriter.ALLOW_PRINTING | PdfWriter.ALLOW_FILL_IN | PdfWriter.ALLOW_SCREENREADERS)]
        [InlineData(0, 3, false, false, PdfWriter.ALLOW_MODIFY_ANNOTATIONS | PdfWriter.ALLOW_FILL_IN)]
        [InlineData(2, 4, false, false, PdfWriter.ALLOW_PRINTING | PdfWriter.ALLOW_MODIFY_CONTENTS | PdfWriter.ALLOW_MODIFY_ANNOTATIONS | PdfWriter.ALLOW_FILL_IN | PdfWriter.ALLOW_ASSEMBLY)]
        public void EachPrintingAndChangesChoiceGrantsItsPermissionBits(int print, int changes, bool copy, bool screenReaders, int bits)
        {
            var output = Encrypt(find =>
            {
                ((ComboBox)find("_print")).SelectedIndex = print;
                ((ComboBox)find("_changes")).SelectedIndex = changes;
                ((CheckBox)find("_allowCopy")).Checked = copy;
                ((CheckBox)find("_allowScreenReaders")).Checked = screenReaders;
            }, App.Pdf("bits" + print + changes + ".pdf", 1)).Single();
            Assert.Equal(bits, Permissions(output));
        }

        [Theory]
        [InlineData("_denyAnyAccess", "_enableFullAccess", AllBits)]
        [InlineData("_enableFullAccess", "_denyAnyAccess", 0)]
        public void FullAndNoAccessSetEveryPermission(string first, string last, int bits)
        {
            var output = Encrypt(find =>
            {
                ((Button)find(first)).PerformClick();
                ((Button)find(last)).PerformClick();
            }, App.Pdf(last + ".pdf", 1)).Single();
            Assert.Equal(bits, Permissions(output));
        }
    }
}
