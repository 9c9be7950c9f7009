/*
 * Supplies an image as the watermark element: its Size sets the stamp page size, and it is drawn
 * at that page's origin.
 */
using PdfSharp.Drawing;

namespace TeltaDex
{
    class ImageWatermarker : Watermarker
    {
        private XImage WaterImage => PageOption.Element as XImage;

        protected override XSize ElementSize
        {
            get { return WaterImage.Size; }
        }

        protected override void AddWatermark(XGraphics gfx)
        {
            gfx.DrawImage(WaterImage, 0, 0);
        }
    }
}
