/*
 * Fills the layout gallery with the nine built-in layouts and the shared custom layout, each shown
 * with its resource text and tip. A new gallery selects the first item.
 */
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex
{
    internal class TextLayoutGallery : LayoutGallery
    {
        /// <summary>
        /// Static, but rebuilt by InitializeLayouts on every construction, so each instance adds
        /// GalleryItem objects of its own.
        /// </summary>
        private static GalleryItem[] _textLayouts;

        /// <summary>
        /// Creates new GalleryItem objects on each call, but the layouts inside them are the shared
        /// static instances, so every gallery points at the same layout objects. The order runs
        /// upper row, then Center and the two diagonals, then lower row, with Custom last.
        /// </summary>
        public static void InitializeLayouts()
        {
            _textLayouts = new[]
            {
                new GalleryItem(SellanexLayout.UpperLeftLayout, Resources.UpperLeftText, null, Resources.UpperLeftLayoutTip, null),
                new GalleryItem(SellanexLayout.UpperMiddleLayout, Resources.UpperMiddleText, null, Resources.UpperMiddleLayoutTip, null),
                new GalleryItem(SellanexLayout.UpperRightLayout, Resources.UpperRightText, null, Resources.UpperRightLayoutTip, null),
                new GalleryItem(SellanexLayout.CenterLayout, Resources.CenterText, null, Resources.CenterLayoutTip, null),
                new GalleryItem(SellanexLayout.UpperLeftToLowerRightLayout, Resources.UpperLeftToLowerRightText, null, Resources.UpperLeftToLowerRightLayoutTip, null),
                new GalleryItem(SellanexLayout.LowerLeftToUpperRightLayout, Resources.LowerLeftToUpperRightText, null, Resources.LowerLeftToUpperRightLayoutTip, null),
                new GalleryItem(SellanexLayout.LowerLeftLayout, Resources.LowerLeftText, null, Resources.LowerLeftLayoutTip, null),
                new GalleryItem(SellanexLayout.LowerMiddleLayout, Resources.LowerMiddleText, null, Resources.LowerMiddleLayoutTip, null),
                new GalleryItem(SellanexLayout.LowerRightLayout, Resources.LowerRightText, null, Resources.LowerRightLayoutTip, null),
                new GalleryItem(customLayout, Resources.CustomText, null, Resources.CustomLayoutTip, null)
            };
        }

        public TextLayoutGallery()
            : base()
        {
            // The popup shows at least five items per row, while the base constructor sets the
            // in-ribbon minimum to one.
            PopupMinimumItemsInRowCount = 5;
            InitializeLayouts();
            // Relies on InitializeLayouts having run just before, because the static array is
            // replaced on each call.
            Items.AddRange(_textLayouts);
            // Items[0] is the upper-left item, so a new gallery starts on that layout, and
            // SelectedLayout reads it back from the item's Data.
            SelectedItem = Items[0];
        }
    }
}
