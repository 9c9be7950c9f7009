/*
 * Lists where a watermark sits relative to page content and the layout positions a watermark can
 * take.
 */
namespace TeltaDex
{
    public enum WatermarkEmbeddingLayer
    {
        Overlay,
        Underlay
    }
    /// <summary>  
    /// 平铺方式。仿照word的布局方式
    /// </summary>  
    public enum SellanexLayoutKind
    {
        UpperLeft,
        LowerLeft,
        UpperRight,
        LowerRight,
        UpperMiddle,
        LowerMiddle,
        Center,
        LowerLeftToUpperRight,
        UpperLeftToLowerRight,
        /// <summary>
        /// Custom is the only member that names no fixed position or diagonal.
        /// </summary>
        Custom
    }
}
