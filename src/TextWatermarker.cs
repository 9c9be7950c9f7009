/*
 * Supplies a Text element as the watermark: its Size sets the stamp page size, and SharpHelper
 * draws it onto that page's graphics.
 */
using System.Diagnostics.CodeAnalysis;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

namespace TeltaDex
{
    [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
    class TextWatermarker : Watermarker
    {
        private Text WaterText => PageOption.Element as Text;

        protected override XSize ElementSize {
            get { return WaterText.Size; }
        }

        protected override void AddWatermark(XGraphics gfx)
        {
            SharpHelper.DrawTextToXGraphics(gfx, WaterText);
        }
    }
}
