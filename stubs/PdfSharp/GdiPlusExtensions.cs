// Stand-in for the System.Drawing conversions of the GDI+ build of PDFsharp (XImage.FromGdiPlusImage, XSize.ToSizeF), which no package
// registry serves: only what TeltaDex calls, built on System.Drawing and the core build's XImage.FromStream.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PdfSharp.Drawing
{
    public static class GdiPlusExtensions
    {
        extension(XImage)
        {
            public static XImage FromGdiPlusImage(Image image)
            {
                var stream = new MemoryStream();
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return XImage.FromStream(stream);
            }
        }

        public static SizeF ToSizeF(this XSize size)
        {
            return new SizeF((float)size.Width, (float)size.Height);
        }
    }
}
