/*
 * Adds extension methods that produce new bitmaps from an existing image, either scaled to a given
 * size or with reduced opacity.
 */
using System.Drawing.Drawing2D;

namespace System.Drawing
{
    public static class ImageUtilities
    {
        public static Bitmap ResizeImage(this Image image, int width, int height, bool disposeOriginalImage)
        {
            // The image is stretched to exactly width by height, so its aspect ratio is not kept.
            var bmp = new Bitmap(width, height);
            using (var gr = Graphics.FromImage(bmp))
            {
                gr.CompositingQuality = CompositingQuality.HighQuality;
                gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gr.SmoothingMode = SmoothingMode.HighQuality;
                gr.DrawImage(image, 0, 0, bmp.Width, bmp.Height);
            }

            // The original is disposed only after it has been drawn into the new bitmap.
            if (disposeOriginalImage)
            {
                image.Dispose();
            }

            return bmp;
        }

        public static Image Transparentify(this Image image, float opacity)
        {
            if (image == null)
            {
                return null;
            }

            // Opacity must lie between 0 and 1 inclusive.
            if (opacity < 0 || opacity > 1)
            {
                throw new ArgumentException();
            }

            var retVal = new Bitmap(image.Width, image.Height);
            var gfx = Graphics.FromImage(retVal);

            // Matrix33 scales each pixel's alpha, and the rest of the matrix stays identity so
            // colours are unchanged. For example, opacity 0.5 turns an alpha of 255 into about
            // 128.
            var matrix = new Imaging.ColorMatrix { Matrix33 = opacity };

            var attributes = new Imaging.ImageAttributes();
            attributes.SetColorMatrix(matrix, Imaging.ColorMatrixFlag.Default, Imaging.ColorAdjustType.Bitmap);

            gfx.DrawImage(image, new Rectangle(0,0, retVal.Width, retVal.Height),0,0,image.Width,image.Height, GraphicsUnit.Pixel, attributes);
            gfx.Dispose();
            attributes.Dispose();
            return retVal;
        }
    }
}
