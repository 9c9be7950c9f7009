/*
 * Sets up the image-to-PDF action for a grid of files. It lists the image formats it accepts,
 * shows the Destination column, and uses an ImageConverter as its worker. For each grid row it
 * builds a work item from the row's source path and the destination name joined to the main
 * window's output folder.
 */
namespace TeltaDex
{
    class ImageToPdfPage : ActionPage<DestinationItem, object>
    {
        public override FileFormat SourceFormat
        {
            get { return FileFormat.Images; }
        }

        /// <summary>
        /// The general Images entry comes first, followed by each specific image format, with TIFF
        /// last.
        /// </summary>
        public override FileFormat[] SourceFormats
        {
            get
            {
                return new[]
                {
                    FileFormat.Images,
                    FileFormat.JpegImages, FileFormat.PngImages, FileFormat.BmpImages, FileFormat.IconImages,
                    FileFormat.GifImages, FileFormat.WmfImages, FileFormat.EmfImages, FileFormat.ExifImages,
                    FileFormat.TiffImage
                };
            }
        }

        public ImageToPdfPage()
        {
            // The Destination column is shown because each row's output file name is read from it.
            VisibleColumns.Add(Global.Grid.Destination);
        }

        protected override void InitializeActor()
        {
            Actor = new ImageConverter();
        }

        /// <summary>
        /// For example, with output folder C:\out and row destination a.pdf, the item's Destination
        /// becomes C:\out\a.pdf.
        /// </summary>
        protected override DestinationItem GetIthActionItem(SellanexGrid grid, int i)
        {
            return new DestinationItem
            {
                Source = (string)grid.Source.GetValueAt(i),
                Destination = System.IO.Path.Combine(Global.MainWindow.OutputFolder, (string)grid.Destination.GetValueAt(i)),
            };
        }

    }
}
