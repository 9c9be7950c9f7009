/*
 * Places a watermark element on a page. Each layout yields one transform for the on-screen
 * preview, where y grows downward, and one for the PDF page, where y grows upward from the page
 * box's lower-left corner. Built-in layouts derive position and rotation from their Kind, using
 * page-relative margins and the page diagonal. The custom layout uses a stored position. Both
 * transforms rotate the element about its own center first and then move it, so the two methods
 * must stay in step when either changes.
 */
using System;
using System.Drawing;
using PdfSharp.Drawing;
using iTextSharp.text;
using System.Drawing.Drawing2D;

namespace TeltaDex
{
    /// <summary>
    /// Top-left corner of the element in top-down page units, plus a rotation in degrees that the
    /// custom layout passes unchanged to its rotate calls.
    /// </summary>
    public struct SellanexPosition
	{
		public float X;
		public float Y;
		public float Rotation;

		/// <summary>
		/// Reads or writes X and Y together and leaves Rotation as it is.
		/// </summary>
		public PointF Spot
		{
			get
			{
				return new PointF(X, Y);
			}
			set
			{
				X = value.X;
				Y = value.Y;
			}
		}
    }

    public abstract class SellanexLayout
    {
        /// <summary>
        /// Shared instances: the galleries put these same objects into their items, so a change to
        /// one of their public fields is seen everywhere.
        /// </summary>
        public static readonly SellanexLayout UpperLeftLayout = CreateLayout(SellanexLayoutKind.UpperLeft);
        public static readonly SellanexLayout UpperMiddleLayout = CreateLayout(SellanexLayoutKind.UpperMiddle);
        public static readonly SellanexLayout UpperRightLayout = CreateLayout(SellanexLayoutKind.UpperRight);
        public static readonly SellanexLayout CenterLayout = CreateLayout(SellanexLayoutKind.Center);
        public static readonly SellanexLayout LowerLeftLayout = CreateLayout(SellanexLayoutKind.LowerLeft);
        public static readonly SellanexLayout LowerMiddleLayout = CreateLayout(SellanexLayoutKind.LowerMiddle);
        public static readonly SellanexLayout LowerRightLayout = CreateLayout(SellanexLayoutKind.LowerRight);
        public static readonly SellanexLayout UpperLeftToLowerRightLayout = CreateLayout(SellanexLayoutKind.UpperLeftToLowerRight);
        public static readonly SellanexLayout LowerLeftToUpperRightLayout = CreateLayout(SellanexLayoutKind.LowerLeftToUpperRight);
        /// <summary>
        /// Not readonly, and a separate instance from the gallery's custom layout. The cast holds
        /// because CreateLayout returns a SellanexCustomLayout for Custom.
        /// </summary>
        public static SellanexCustomLayout CustomLayout = (SellanexCustomLayout)CreateLayout(SellanexLayoutKind.Custom);

		public SellanexLayoutKind Kind;
		public float Opacity = 1.0f;
        /// <summary>
        /// Watermarker draws over the page content only for Overlay; every other value goes under
        /// it.
        /// </summary>
        public WatermarkEmbeddingLayer EmbeddingLayer;

        /// <summary>
        /// Custom gets its own class. Every other kind becomes a BuiltInLayout that works out its
        /// placement from the kind.
        /// </summary>
        private static SellanexLayout CreateLayout(SellanexLayoutKind kind)
        {
            switch (kind)
            {
                case SellanexLayoutKind.Custom:
                    return new SellanexCustomLayout();
                default:
                    return new BuiltInLayout(kind);
            }
        }

        /// <summary>
        /// Returns a transform for a top-down page of the given size; the element itself is drawn
        /// at the transform's origin.
        /// </summary>
        public abstract XMatrix PerformLayoutOnPreviewPage(System.Drawing.SizeF pageSize, System.Drawing.SizeF elementSize);

        /// <summary>
        /// Returns a transform in PDF user space for the given page box, whose origin is its
        /// lower-left corner.
        /// </summary>
        public abstract Matrix PerformLayoutOnPdfPage(iTextSharp.text.Rectangle actualBox, System.Drawing.SizeF elementSize);

        class BuiltInLayout : SellanexLayout
        {
            protected enum LocationType
            {
                None,
                Left,
                Right,
                Center,
                Top,
                Bottom,
                Middle
            }
            protected enum RotationType
            {
                None,
                TopLeftToBottomRight,
                BottomLeftToTopRight
            }

            /// <summary>
            /// Margins are a fraction of the page size: 0.0125 of a 600-wide page is 7.5 units.
            /// </summary>
            private const float HorizontalMarginRatio = 0.0125f;
            private const float VerticalMarginRatio = 0.0125f;

            public BuiltInLayout(SellanexLayoutKind kind)
            {
                Kind = kind;
                Opacity = 1.0f;
                EmbeddingLayer = WatermarkEmbeddingLayer.Underlay;
            }

            /// <summary>
            /// Gives the element's left edge, measured from the page's left. Example with page
            /// width 600 and element width 200: Left gives 7.5, Right gives 600 − 200 − 7.5 =
            /// 392.5, Center gives 300 − 100 = 200, and None gives 0.
            /// </summary>
            protected static float CalculateHorizontalPosition(SizeF pageSize, SizeF elementSize,
                LocationType type)
            {
                switch (type)
                {
                    case LocationType.Left:
                        return pageSize.Width * HorizontalMarginRatio;
                    case LocationType.Right:
                        return pageSize.Width - elementSize.Width - pageSize.Width * HorizontalMarginRatio;
                    case LocationType.Center:
                        return pageSize.Width / 2 - elementSize.Width / 2;
                        default:
                        return 0;
                }
            }

            /// <summary>
            /// Gives the element's top edge, measured downward from the page top. Example with page
            /// height 800 and element height 100: Top gives 10, Bottom gives 800 − 10 − 100 = 690,
            /// Middle gives 400 − 50 = 350, and None gives 0.
            /// </summary>
            protected static float CalculateVerticalPosition(SizeF pageSize, SizeF elementSize, LocationType type)
            {
                switch (type)
                {
                    case LocationType.Top:
                        return pageSize.Height * VerticalMarginRatio;
                    case LocationType.Bottom:
                        return pageSize.Height - (pageSize.Height * VerticalMarginRatio) - elementSize.Height;
                    case LocationType.Middle:
                        return pageSize.Height / 2 - elementSize.Height / 2;
                        default:
                        return 0;
                }
            }

            /// <summary>
            /// Uses the angle of the page diagonal in radians. For a 600 by 800 page, atan2(800,
            /// 600) ≈ 0.927, about 53.13°. The bottom-left to top-right case returns 2π − 0.927 ≈
            /// 5.356, the same turn as −53.13°.
            /// </summary>
            protected static double CalculateRotation(SizeF pageSize, RotationType type)
            {
                var diagonalAngle = Math.Atan2(pageSize.Height, pageSize.Width);
                switch (type)
                {
                    case RotationType.TopLeftToBottomRight:
                        return diagonalAngle;
                    case RotationType.BottomLeftToTopRight:
                        return Math.PI * 2 - diagonalAngle;
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Diagonal kinds are centered in both directions, so turning about the element's
            /// center keeps it in the middle of the page.
            /// </summary>
            protected LocationType GetHorizontalLocationTypeByLayoutKind()
            {
                switch (Kind)
                {
                    case SellanexLayoutKind.UpperLeft:
                    case SellanexLayoutKind.LowerLeft:
                        return LocationType.Left;
                    case SellanexLayoutKind.UpperRight:
                    case SellanexLayoutKind.LowerRight:
                        return LocationType.Right;
                    case SellanexLayoutKind.UpperMiddle:
                    case SellanexLayoutKind.LowerMiddle:
                    case SellanexLayoutKind.Center:
                    case SellanexLayoutKind.LowerLeftToUpperRight:
                    case SellanexLayoutKind.UpperLeftToLowerRight:
                        return LocationType.Center;
                    default:
                        return LocationType.None;
                }
            }

            protected LocationType GetVerticalLocationTypeByLayoutKind()
            {
                switch (Kind)
                {
                    case SellanexLayoutKind.UpperLeft:
                    case SellanexLayoutKind.UpperRight:
                    case SellanexLayoutKind.UpperMiddle:
                        return LocationType.Top;
                    case SellanexLayoutKind.LowerLeft:
                    case SellanexLayoutKind.LowerRight:
                    case SellanexLayoutKind.LowerMiddle:
                        return LocationType.Bottom;
                    case SellanexLayoutKind.Center:
                    case SellanexLayoutKind.LowerLeftToUpperRight:
                    case SellanexLayoutKind.UpperLeftToLowerRight:
                        return LocationType.Middle;
                    default:
                        return LocationType.None;
                }
            }

            /// <summary>
            /// Only the two diagonal kinds rotate; every other kind gets 0.
            /// </summary>
            protected RotationType GetRotationTypeByLayoutKind()
            {
                switch (Kind)
                {
                    case SellanexLayoutKind.UpperLeftToLowerRight:
                        return RotationType.TopLeftToBottomRight;
                    case SellanexLayoutKind.LowerLeftToUpperRight:
                        return RotationType.BottomLeftToTopRight;
                    default:
                        return RotationType.None;
                }
            }

            public override XMatrix PerformLayoutOnPreviewPage(System.Drawing.SizeF pageSize, System.Drawing.SizeF elementSize)
            {
                XMatrix matrix = new XMatrix();
                var gapX = CalculateHorizontalPosition(pageSize, elementSize, GetHorizontalLocationTypeByLayoutKind());
                var gapY = CalculateVerticalPosition(pageSize, elementSize, GetVerticalLocationTypeByLayoutKind());
                // With the prepend calls, the step added last acts first on points: the element is
                // rotated about its center, then shifted by the gaps.
                matrix.TranslatePrepend(gapX, gapY);

                var angle = CalculateRotation(pageSize, GetRotationTypeByLayoutKind());
                // The rotate call takes degrees, hence the conversion from radians.
                var transformAngle = (float)Helper.RadiansToDegrees(angle);
                matrix.RotateAtPrepend(transformAngle, 
                    new XPoint(elementSize.Width / 2, elementSize.Height / 2));
                return matrix;
            }

            public override Matrix PerformLayoutOnPdfPage(iTextSharp.text.Rectangle actualBox, System.Drawing.SizeF elementSize)
            {
                var matrix = new Matrix();
                // System.Drawing Matrix.Translate and RotateAt prepend by default. Points are
                // therefore rotated first, then moved by the gaps, then moved by the box's
                // lower-left corner, which need not be at 0,0.
                matrix.Translate(actualBox.Left, actualBox.Bottom);
                var pageSize = new SizeF(actualBox.Width, actualBox.Height);
                var gapX = CalculateHorizontalPosition(pageSize, elementSize, GetHorizontalLocationTypeByLayoutKind());
                var gapY = CalculateVerticalPosition(pageSize, elementSize, GetVerticalLocationTypeByLayoutKind());
                // Turns the top-down distance into a bottom-up one. Example with box height 800,
                // element height 100 and a Top gap of 10: 800 − 10 − 100 = 690, which leaves the
                // element's top edge 10 below the box top.
                gapY = pageSize.Height - gapY - elementSize.Height;
                matrix.Translate(gapX, gapY);

                var angle = CalculateRotation(pageSize, GetRotationTypeByLayoutKind());
                var transformAngle = (float)Helper.RadiansToDegrees(angle);
                // Negated because y points up in PDF space, so the element turns the same visual
                // way as in the preview.
                matrix.RotateAt(-transformAngle, new PointF(elementSize.Width / 2, elementSize.Height / 2));
                return matrix;
            }
        }
    }

	public class SellanexCustomLayout : SellanexLayout
	{
	    /// <summary>
	    /// Same steps as the built-in preview, with the stored position in place of computed gaps
	    /// and Rotation already in degrees.
	    /// </summary>
	    public override XMatrix PerformLayoutOnPreviewPage(System.Drawing.SizeF pageSize, System.Drawing.SizeF elementSize)
	    {
            XMatrix matrix = new XMatrix();

            matrix.TranslatePrepend(Position.X, Position.Y);
            matrix.RotateAtPrepend(Position.Rotation,
                new XPoint(elementSize.Width / 2, elementSize.Height / 2));
            return matrix;
        }

	    public override Matrix PerformLayoutOnPdfPage(iTextSharp.text.Rectangle actualBox, System.Drawing.SizeF elementSize)
	    {
            var matrix = new Matrix();
            matrix.Translate(actualBox.Left, actualBox.Bottom);
            var pageSize = new SizeF(actualBox.Width, actualBox.Height);

            // Same top-down to bottom-up conversion as the built-in layout: Y of 50 on an 800-high
            // box with a 100-high element gives 800 − 50 − 100 = 650.
            var gapY = pageSize.Height - Position.Y - elementSize.Height;
            matrix.Translate(Position.X, gapY);

            // Negated for the upward y axis, as in the built-in layout.
            matrix.RotateAt(-Position.Rotation, new PointF(elementSize.Width / 2, elementSize.Height / 2));
            return matrix;
	    }

	    /// <summary>
	    /// A struct, so reading it yields a copy. Change it by assigning a whole value, or by
	    /// setting fields directly on this field.
	    /// </summary>
	    public SellanexPosition Position;

	    /// <summary>
	    /// Starts in the underlay layer at zero position and rotation, with Opacity at its 1.0
	    /// field default.
	    /// </summary>
	    public SellanexCustomLayout()
	    {
	        Kind = SellanexLayoutKind.Custom;
	        EmbeddingLayer = WatermarkEmbeddingLayer.Underlay;
	    }
	}
}
