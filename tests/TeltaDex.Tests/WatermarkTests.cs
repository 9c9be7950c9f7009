/*
 * Tests the text and image watermark tabs and the preview pane end to end. Each test fills in a
 * tab's controls on the UI thread and runs or previews the job. It then reads the output PDFs with
 * iTextSharp to find where and how the mark was stamped. Pdfs makes the input files, Mark pulls a
 * stamped mark's matrix and form out of a page's content, and Place maps points of the mark onto
 * the page. The last three theories call SellanexLayout directly on a fixed box and element size,
 * comparing PDF placement with preview placement.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Elegant.Ui;
using iTextSharp.text.pdf;
using PdfSharp.Drawing;
using Xunit;
using Rectangle = iTextSharp.text.Rectangle;
using WinControl = System.Windows.Forms.Control;

namespace TeltaDex.Tests
{
    [Collection("App")]
    public class WatermarkTests
    {
        private readonly App _app;

        public WatermarkTests(App app)
        {
            _app = app;
        }

        /// <summary>
        /// Searches the whole control tree under parent on the UI thread and takes the first
        /// control with that name. It throws if there is none.
        /// </summary>
        private T Find<T>(WinControl parent, string name) where T : WinControl
        {
            return _app.Ui(() => (T)parent.Controls.Find(name, true).First());
        }

        /// <summary>
        /// The write itself is not wrapped in _app.Ui, so callers run it inside an _app.Ui block.
        /// </summary>
        private void Set(WinControl page, string name, decimal value)
        {
            Find<NumericUpDown>(page, name).Value = value;
        }

        // Two files: an A4 page with its box at 30,40 or a Letter page turned by /Rotate 90, then an A5 page.
        private static string[] Pdfs(string prefix)
        {
            // The first rectangle spans 595 by 842, A4's size, but starts at 30,40, so its box
            // does not begin at the origin. The index n, 0 or 1, goes into the file name.
            return new[] { new Rectangle(30, 40, 625, 882), new Rectangle(iTextSharp.text.PageSize.Letter).Rotate() }.Select((size, n) =>
            {
                var path = Path.Combine(App.Input, prefix + n + ".pdf");
                using (var stream = new FileStream(path, FileMode.Create))
                {
                    var document = new iTextSharp.text.Document(size);
                    PdfWriter.GetInstance(document, stream);
                    document.Open();
                    document.Add(new iTextSharp.text.Paragraph("page 1"));
                    // The page size is set before NewPage, so A5 (420 by 595) applies to the
                    // second page only.
                    document.SetPageSize(iTextSharp.text.PageSize.A5);
                    document.NewPage();
                    document.Add(new iTextSharp.text.Paragraph("page 2"));
                    document.Close();
                }
                return path;
            }).ToArray();
        }

        // A page's stamped mark: its matrix, its form's size, content and resources, and whether it is over the text.
        private class Mark
        {
            public float[] Matrix;
            public float Width, Height;
            public string Content;
            public PdfDictionary Resources;
            public bool Over;

            public Mark(PdfReader reader, int page)
            {
                var content = App.Text(reader, page);
                // Looks for six numbers and "cm", followed directly by an identity "cm" and a
                // named XObject drawn with Do. Group 1 is the placing matrix and group 2 the
                // form's resource name. Only the first such match on the page is read.
                var match = Regex.Match(content, @"((?:[-\d.]+ ){6})cm\s+q 1 0 0 1 0 0 cm /(\w+) Do");
                Matrix = match.Groups[1].Value.Trim().Split(' ').Select(float.Parse).ToArray();
                // The text "(page N)" is drawn on page N, so a mark whose drawing starts later in
                // the content stream is painted over the text.
                Over = match.Index > content.IndexOf("(page " + page + ")", StringComparison.Ordinal);
                var form = (PrStream)reader.GetPageN(page).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject).GetAsStream(new PdfName(match.Groups[2].Value));
                // Width and height are the third and fourth BBox entries, the upper-right corner,
                // which equal the size when the box starts at 0,0.
                Width = form.GetAsArray(PdfName.Bbox).GetAsNumber(2).FloatValue;
                Height = form.GetAsArray(PdfName.Bbox).GetAsNumber(3).FloatValue;
                // GetStreamBytes returns the decoded stream, so the operators can be searched as
                // plain text.
                Content = System.Text.Encoding.ASCII.GetString(PdfReader.GetStreamBytes(form));
                Resources = form.GetAsDict(PdfName.Resources);
            }

            // Where a point of the mark lands, in the page's upright view.
            public PointF Place(float x, float y)
            {
                var points = new[] { new PointF(x, y) };
                // The six numbers map to the a b c d e f of a PDF matrix, which takes a point from
                // the form's space to page space.
                new Matrix(Matrix[0], Matrix[1], Matrix[2], Matrix[3], Matrix[4], Matrix[5]).TransformPoints(points);
                return points[0];
            }
        }

        [Fact]
        public void TextMarkGoesOverEveryPageAtLowerRightInTheChosenSizeColourAndOpacity()
        {
            var page = _app.Page<TextWatermarkPage>();
            _app.Add(Pdfs("text"));
            _app.Ui(() => Find<TextBox>(page, "WaterString").Text = "");
            // An empty watermark text leaves Start disabled.
            Assert.False(_app.Ui(() => ApplicationCommands.Start.Enabled));
            _app.Ui(() =>
            {
                Find<TextBox>(page, "WaterString").Text = "DRAFT";
                Find<FontSizeComboBox>(page, "FontSize").Text = "48";
                Find<FontColorGallery>(page, "FontColor").SelectedColor = Color.Red;
                var gallery = Find<LayoutGallery>(page, "TextLayoutGallery");
                gallery.SelectedItem = gallery.Items.Single(item => item.Data == SellanexLayout.LowerRightLayout);
                Set(page, "_opacityLevel", 50);
                Find<RadioButton>(page, "_overlay").Checked = true;
            });
            // Choosing overlay shows the overlay tip in the app's notification text.
            Assert.Contains(Properties.Resources.OverlayTip, _app.Notification);
            Assert.True(_app.Ui(() => ApplicationCommands.Start.Enabled));
            _app.Run();

            foreach (var name in new[] { "text0", "text1" })
            {
                // Output names are the input name plus ".TextMark.pdf". Both files and both pages
                // are checked, so the offset A4 page, the turned Letter page and the A5 pages are
                // all covered.
                var reader = new PdfReader(Path.Combine(App.Output, name + ".TextMark.pdf"));
                for (int i = 1; i <= 2; i++)
                {
                    var mark = new Mark(reader, i);
                    var box = reader.GetPageSizeWithRotation(i);
                    Assert.Contains("(DRAFT) Tj", mark.Content);
                    Assert.Contains("/F0 48 Tf", mark.Content);
                    Assert.Contains("1 0 0 rg", mark.Content);
                    // 50 percent opacity comes out as a fill alpha of 128/255, about 0.502.
                    Assert.Equal(128 / 255f, mark.Resources.GetAsDict(PdfName.Extgstate).GetAsDict(new PdfName("GS0")).GetAsNumber(new PdfName("ca")).FloatValue, 3);
                    Assert.True(mark.Over);
                    // (Width, 0) is the mark's lower-right corner. It should sit an eightieth of
                    // the page's width in from the right edge and an eightieth of its height above
                    // the bottom; on a 595-wide page that is 595 × 0.0125 ≈ 7.44 points.
                    var corner = mark.Place(mark.Width, 0);
                    Assert.Equal(box.Width * 0.0125f, box.Right - corner.X, 1);
                    Assert.Equal(box.Height * 0.0125f, corner.Y - box.Bottom, 1);
                }
            }
        }

        [Fact]
        public void BrowsedImageMarkGoesUnderEveryPageScaledAtTheCustomPlaceAndTurn()
        {
            var page = _app.Page<ImageWatermarkPage>();
            _app.Add(Pdfs("image"));
            var picture = Path.Combine(App.Input, "mark.png");
            // A blank 200 by 100 pixel PNG serves as the mark.
            using (var bitmap = new Bitmap(200, 100)) bitmap.Save(picture);
            var images = Find<WatermarkImagesGallery>(page, "_watermarkImages");
            _app.Ui(() =>
            {
                images.SetSelectedImage(picture);
                Find<ImageScaleDropDown>(page, "ImageScaleDropDown").SelectedScaleIndex = 2;
                var gallery = Find<LayoutGallery>(page, "LayoutGallery");
                gallery.SelectedItem = gallery.Items.Last();
                // Positions 1 and 2 end up as 72 and 144 points from the page's left and top
                // edges, as the centre checks below show.
                Set(page, "_horizontalPosition", 1);
                Set(page, "_verticalPosition", 2);
                Set(page, "_rotation", 30);
                Set(page, "_opacityLevel", 100);
                Find<RadioButton>(page, "_underlay").Checked = true;
            });
            var first = _app.Ui(() => images.Items[0]);
            Assert.Same(first, _app.Ui(() => images.SelectedItem));
            // Picking an image puts it first in the gallery, selects it, and copies the file into
            // the recent-images folder under its own name.
            Assert.True(File.Exists(Helper.RecentWatermarkImagesDir + Path.GetFileName((string)first.Data)));
            _app.Run();

            foreach (var name in new[] { "image0", "image1" })
            {
                // Image output names end in "_image_watermarked.pdf", unlike the text tab's
                // suffix.
                var reader = new PdfReader(Path.Combine(App.Output, name + "_image_watermarked.pdf"));
                for (int i = 1; i <= 2; i++)
                {
                    var mark = new Mark(reader, i);
                    var box = reader.GetPageSizeWithRotation(i);
                    var forms = mark.Resources.GetAsDict(PdfName.Xobject);
                    // The image inside the mark's form is 100 pixels wide, half the 200-pixel
                    // bitmap, for the scale at index 2.
                    Assert.Equal(100, forms.GetAsStream(forms.Keys.Single()).GetAsNumber(PdfName.Width).IntValue);
                    Assert.False(mark.Over);
                    // A rotation of 30 gives the cosine and sine of −30 degrees, so the mark is
                    // turned clockwise on the page.
                    Assert.Equal(Math.Cos(-Math.PI / 6), mark.Matrix[0], 3);
                    Assert.Equal(Math.Sin(-Math.PI / 6), mark.Matrix[1], 3);
                    var centre = mark.Place(mark.Width / 2, mark.Height / 2);
                    // The centre lies half the mark's size in from the point 72 points right of
                    // the left edge and 144 points below the top. So the custom position places
                    // the unturned mark's top-left corner, and the turn happens about its centre.
                    Assert.Equal(box.Left + 72 + mark.Width / 2, centre.X, 1);
                    Assert.Equal(box.Top - 144 - mark.Height / 2, centre.Y, 1);
                }
            }
        }

        [Fact]
        public void ATenthBrowsedImageDropsTheOldestRecentOneWithItsCopy()
        {
            var page = _app.Page<ImageWatermarkPage>();
            var images = Find<WatermarkImagesGallery>(page, "_watermarkImages");
            for (int i = 0; i < 10; i++)
            {
                var picture = Path.Combine(App.Input, "recent" + i + ".png");
                // Each bitmap has a different width, so no two pictures are the same.
                using (var bitmap = new Bitmap(10 + i, 10)) bitmap.Save(picture);
                _app.Ui(() => images.SetSelectedImage(picture));
            }
            var shown = _app.Ui(() => images.Items.Where(item => item.CategoryName == "RecentWatermarkImages").Select(item => Path.GetFileName((string)item.Data)).ToArray());
            // After ten picks only nine recent images are listed, and the folder holds copies of
            // exactly those nine, so the dropped image's copy is gone.
            Assert.Equal(9, shown.Length);
            Assert.Equal(shown.OrderBy(name => name), Directory.GetFiles(Helper.RecentWatermarkImagesDir).Select(Path.GetFileName).OrderBy(name => name));
        }

        // Types the text, selects the rotated file's row and presses Preview on the text tab.
        private Previewer OpenPreview(string prefix, string text)
        {
            var page = _app.Page<TextWatermarkPage>();
            _app.Add(Pdfs(prefix));
            _app.Ui(() =>
            {
                Find<TextBox>(page, "WaterString").Text = text;
                // Row 2 is the second added file, whose first page is the turned Letter page.
                _app.Window.DataGrid.Selection.SelectRow(2, true);
                Find<ToggleButton>(page, "WatermarkPreview").PerformClick();
            });
            return _app.Window.Previewer;
        }

        private void Press(WinControl parent, string button)
        {
            _app.Ui(() => Find<Button>(parent, button).PerformClick());
        }

        private bool Enabled(WinControl parent, string button)
        {
            return _app.Ui(() => Find<Button>(parent, button).Enabled);
        }

        [Fact]
        public void PreviewShowsTheSelectedRowsPagesAndTheirMark()
        {
            var imagePage = _app.Page<ImageWatermarkPage>();
            var previewer = OpenPreview("preview", "PROOF");
            var viewer = Find<PdfSharp.Forms.PagePreview>(previewer, "PageViewer");
            Assert.True(_app.Ui(() => previewer.Visible));
            // The other watermark tab's toggle stays up.
            Assert.False(_app.Ui(() => Find<ToggleButton>(imagePage, "WatermarkPreview").Pressed));
            // The turned Letter page is shown upright as 792 by 612.
            Assert.Equal(new XSize(792, 612), _app.Ui(() => viewer.PageSize));
            // The label shows the selected file's page count of two, zero-padded to four digits.
            Assert.Equal("/0002", _app.Ui(() => Find<System.Windows.Forms.Label>(previewer, "NumberOfPagesLabel").Text));

            // The page's drawing, called as the preview control calls it, on a page of its size.
            var drawn = _app.Ui(() =>
            {
                var document = new PdfSharp.Pdf.PdfDocument();
                var sheet = document.AddPage();
                sheet.Width = XUnit.FromPoint(viewer.PageSize.Width);
                sheet.Height = XUnit.FromPoint(viewer.PageSize.Height);
                // RenderEvent draws into a PdfSharp graphics. Saving the sheet to bytes lets
                // iTextSharp read back the text operators, which shows the mark is drawn along
                // with the page.
                using (var gfx = XGraphics.FromPdfPage(sheet)) previewer.RenderEvent(gfx);
                var stream = new MemoryStream();
                document.Save(stream);
                return stream.ToArray();
            });
            Assert.Contains("(PROOF) Tj", App.Text(new PdfReader(drawn), 1));

            // The zoom at opening is kept so it can be compared after FitToScreen, which must
            // restore it.
            var fit = _app.Ui(() => viewer.ZoomPercent);
            Press(previewer, "NextPage");
            // Page 2 is the A5 page, 420 by 595.
            Assert.Equal(new XSize(420, 595), _app.Ui(() => viewer.PageSize));
            Press(previewer, "ZoomIn");
            Press(previewer, "PreviousPage");
            Assert.Equal(new XSize(792, 612), _app.Ui(() => viewer.PageSize));
            Press(previewer, "FitToScreen");
            Assert.Equal(fit, _app.Ui(() => viewer.ZoomPercent));

            // Pressing the same toggle on the current tab closes the preview.
            Press(_app.Window.RibbonBar.CurrentTabPage, "WatermarkPreview");
            Assert.False(_app.Ui(() => previewer.Visible));
        }

        [Fact]
        public void PreviewGoesAtOnceToALatePageOfALargeFile()
        {
            var page = _app.Page<TextWatermarkPage>();
            _app.Add(App.Pdf("large.pdf", 3000));
            var previewer = _app.Window.Previewer;
            _app.Ui(() =>
            {
                Find<TextBox>(page, "WaterString").Text = "LATE";
                _app.Window.DataGrid.Selection.SelectRow(1, true);
                Find<ToggleButton>(page, "WatermarkPreview").PerformClick();
                // The later pages' sizes are still being read in the background.
                Find<System.Windows.Forms.TextBox>(previewer, "PageNoBox").Text = "2999";
            });
            // The typed page shows at once with its A4 size of 595 by 842. NextPage is enabled
            // because page 3000 follows.
            Assert.Equal(new XSize(595, 842), _app.Ui(() => Find<PdfSharp.Forms.PagePreview>(previewer, "PageViewer").PageSize));
            Assert.True(Enabled(previewer, "NextPage"));
            Press(page, "WatermarkPreview");
        }

        /// <summary>
        /// Each press moves to the next table value in its direction: 75 in goes to 80, and 120 out
        /// goes to 100. Values outside 10–800 land on the nearest end. At 10 or 800 the press
        /// changes nothing, and that direction's button is disabled.
        /// </summary>
        [Theory]
        [InlineData(75, "ZoomIn", 80)]
        [InlineData(120, "ZoomOut", 100)]
        [InlineData(5, "ZoomIn", 10)]
        [InlineData(10, "ZoomOut", 10)]
        [InlineData(900, "ZoomOut", 800)]
        [InlineData(800, "ZoomIn", 800)]
        public void ZoomStepsAlongTheTableAndStopsAtItsEnds(int percent, string button, int expected)
        {
            // A prefix per case gives each case its own input files.
            var previewer = OpenPreview("zoom" + percent + button, "Z");
            var viewer = Find<PdfSharp.Forms.PagePreview>(previewer, "PageViewer");
            _app.Ui(() => viewer.ZoomPercent = percent);
            Press(previewer, button);
            Assert.Equal(expected, _app.Ui(() => viewer.ZoomPercent));
            Assert.Equal(expected < 800, Enabled(previewer, "ZoomIn"));
            Assert.Equal(expected > 10, Enabled(previewer, "ZoomOut"));
            Press(_app.Window.RibbonBar.CurrentTabPage, "WatermarkPreview");
        }

        /// <summary>
        /// On the two-page file, typing 2 shows the 420-wide A5 page with only PreviousPage
        /// enabled. Typing 3, 0 or nothing leaves the 792-wide first page's size in the viewer and
        /// disables both paging buttons.
        /// </summary>
        [Theory]
        [InlineData("2", 420, true, false)]
        [InlineData("3", 792, false, false)]
        [InlineData("0", 792, false, false)]
        [InlineData("", 792, false, false)]
        public void ATypedPageOutsideTheFileShowsNoPageAndStopsPaging(string typed, double width, bool previous, bool next)
        {
            var previewer = OpenPreview("pageno" + typed, "N");
            var viewer = Find<PdfSharp.Forms.PagePreview>(previewer, "PageViewer");
            _app.Ui(() => Find<System.Windows.Forms.TextBox>(previewer, "PageNoBox").Text = typed);
            Assert.Equal(width, _app.Ui(() => viewer.PageSize.Width));
            Assert.Equal(previous, Enabled(previewer, "PreviousPage"));
            Assert.Equal(next, Enabled(previewer, "NextPage"));
            Press(_app.Window.RibbonBar.CurrentTabPage, "WatermarkPreview");
        }

        /// <summary>
        /// A 612 by 792 box whose lower-left corner is at 100,50, and a 100 by 20 element, shared
        /// by the layout theories below.
        /// </summary>
        private static readonly Rectangle Offset = new Rectangle(100, 50, 712, 842);
        private static readonly SizeF Element = new SizeF(100, 20);

        /// <summary>
        /// Maps a point of the element, in PDF units from its lower-left, through the layout's PDF
        /// matrix for Offset and Element.
        /// </summary>
        private static PointF Pdf(SellanexLayout layout, float x, float y)
        {
            var points = new[] { new PointF(x, y) };
            layout.PerformLayoutOnPdfPage(Offset, Element).TransformPoints(points);
            return points[0];
        }

        /// <summary>
        /// Custom gets X 72, Y 144 and Rotation 90. Every other kind is read by reflection from the
        /// static field named after it plus "Layout", so Center gives CenterLayout.
        /// </summary>
        private static SellanexLayout Layout(SellanexLayoutKind kind)
        {
            if (kind == SellanexLayoutKind.Custom)
                return new SellanexCustomLayout { Position = new SellanexPosition { X = 72, Y = 144, Rotation = 90 } };
            return (SellanexLayout)typeof(SellanexLayout).GetField(kind + "Layout").GetValue(null);
        }

        /// <summary>
        /// Margins are an eightieth of the box: 612/80 = 7.65 and 792/80 = 9.9. UpperLeft's
        /// lower-left corner is at 100 + 7.65 = 107.65 across and 842 − 9.9 − 20 = 812.1 up. Middle
        /// is 100 + (612 − 100)/2 = 356, right is 712 − 7.65 − 100 = 604.35, and Center's height is
        /// 50 + (792 − 20)/2 = 436.
        /// </summary>
        [Theory]
        [InlineData(SellanexLayoutKind.UpperLeft, 107.65, 812.1)]
        [InlineData(SellanexLayoutKind.UpperMiddle, 356, 812.1)]
        [InlineData(SellanexLayoutKind.UpperRight, 604.35, 812.1)]
        [InlineData(SellanexLayoutKind.Center, 356, 436)]
        [InlineData(SellanexLayoutKind.LowerLeft, 107.65, 59.9)]
        [InlineData(SellanexLayoutKind.LowerMiddle, 356, 59.9)]
        [InlineData(SellanexLayoutKind.LowerRight, 604.35, 59.9)]
        public void BuiltInKindsKeepAnEightiethOfTheBoxFromItsEdges(SellanexLayoutKind kind, double x, double y)
        {
            var corner = Pdf(Layout(kind), 0, 0);
            Assert.Equal(x, corner.X, 2);
            Assert.Equal(y, corner.Y, 2);
        }

        /// <summary>
        /// (50,10) is the element's centre and (100,10) the middle of its right side, so the angle
        /// between them is the mark's turn. Diagonals centre on 406,446 and run at ±atan(792/612) ≈
        /// 52.31 degrees. Custom's centre is 100 + 72 + 50 = 222 across and 842 − 144 − 10 = 688
        /// up, and its Rotation of 90 gives −90 degrees.
        /// </summary>
        [Theory]
        [InlineData(SellanexLayoutKind.UpperLeftToLowerRight, 406, 446, -52.31)]
        [InlineData(SellanexLayoutKind.LowerLeftToUpperRight, 406, 446, 52.31)]
        [InlineData(SellanexLayoutKind.Custom, 222, 688, -90)]
        public void DiagonalsAndCustomTurnTheMarkAboutItsCentre(SellanexLayoutKind kind, double x, double y, double degrees)
        {
            var centre = Pdf(Layout(kind), 50, 10);
            var end = Pdf(Layout(kind), 100, 10);
            Assert.Equal(x, centre.X, 2);
            Assert.Equal(y, centre.Y, 2);
            Assert.Equal(degrees, Math.Atan2(end.Y - centre.Y, end.X - centre.X) * 180 / Math.PI, 1);
        }

        [Theory]
        [InlineData(SellanexLayoutKind.UpperLeft)]
        [InlineData(SellanexLayoutKind.LowerRight)]
        [InlineData(SellanexLayoutKind.Center)]
        [InlineData(SellanexLayoutKind.UpperLeftToLowerRight)]
        [InlineData(SellanexLayoutKind.LowerLeftToUpperRight)]
        [InlineData(SellanexLayoutKind.Custom)]
        public void PreviewPlacesTheMarkWhereThePdfDoesCountedFromTheTop(SellanexLayoutKind kind)
        {
            // The preview matrix works on a page of the box's size with y counted down from the
            // top. It is checked against the PDF matrix by flipping y inside the element (20 − y)
            // and on the page (Offset.Top − y), and by shifting x by Offset.Left. For example, the
            // preview's (0,0), the element's top-left, must land where the PDF puts (0,20).
            var preview = Layout(kind).PerformLayoutOnPreviewPage(new SizeF(Offset.Width, Offset.Height), Element);
            foreach (var point in new[] { new XPoint(0, 0), new XPoint(100, 0), new XPoint(0, 20), new XPoint(30, 5) })
            {
                var shown = preview.Transform(point);
                var stamped = Pdf(Layout(kind), (float)point.X, (float)(20 - point.Y));
                Assert.Equal(Offset.Left + shown.X, stamped.X, 2);
                Assert.Equal(Offset.Top - shown.Y, stamped.Y, 2);
            }
        }
    }
}
