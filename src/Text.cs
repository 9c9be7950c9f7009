using System;
using PdfSharp;
using PdfSharp.Drawing;

namespace TeltaDex
{
    class Text
    {
        public String String;
        public XColor Color;
        public XFont Font;
        
        /// <summary>
        /// A missing font or empty text gives XSize.Empty. Otherwise the text is measured in points
        /// on an A4 measuring context, and a new context is created and disposed on each call.
        /// </summary>
        public XSize Size
        {
            get
            {
                if (Font == null || String.IsNullOrEmpty(String))
                {
                    return XSize.Empty;
                }

                using (var graphics = XGraphics.CreateMeasureContext(PageSizeConverter.ToSize(PageSize.A4), XGraphicsUnit.Point, XPageDirection.Downwards))
                    return graphics.MeasureString(String, Font);
            }
        }
    }
}
