using System.Drawing;
using System.Drawing.Imaging;

namespace TeltaDex
{
    /// <summary>
    /// Reads the frames of a multi-page TIFF; page numbers are 1-based.
    /// </summary>
    static class TiffImageSplitter
    {
        public static int GetPageCount(string fileName)
        {
            using (var image = Image.FromFile(fileName))
            {
                return image.GetFrameCount(FrameDimension.Page);
            }
        }

        public static Image GetTiffImage(Image tiffImage, int pageNumber)
        {
            tiffImage.SelectActiveFrame(FrameDimension.Page, pageNumber - 1);
            return new Bitmap(tiffImage);
        }
    }
}
