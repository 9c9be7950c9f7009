/*
 * Builds one static set of eight layout gallery items, each pairing a SellanexLayout value with an
 * image and a tooltip from resources, and fills every new gallery from that set. InitializeLayouts
 * must run before the first gallery is constructed, because the constructor reads the static
 * array.
 */
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex
{
    internal class ImageLayoutGallery : LayoutGallery
    {
        /// <summary>
        /// Shared by every instance: the same GalleryItem objects are added to the Items of each
        /// gallery.
        /// </summary>
        private static GalleryItem[] _imageLayouts;
        public static void InitializeLayouts()
        {
            // Array order is the gallery order, so the first entry becomes the default selection.
            _imageLayouts = new[]
                {
                    new GalleryItem(SellanexLayout.UpperLeftLayout, Resources.UpperLeftImage, null,
                                    Resources.UpperLeftLayoutTip),
                    new GalleryItem(SellanexLayout.UpperMiddleLayout, Resources.UpperMiddleImage, null,
                                    Resources.UpperMiddleLayoutTip),
                    new GalleryItem(SellanexLayout.UpperRightLayout, Resources.UpperRightImage, null,
                                    Resources.UpperRightLayoutTip),
                    new GalleryItem(SellanexLayout.CenterLayout, Resources.CenterImage, null,
                                    Resources.CenterLayoutTip),
                    new GalleryItem(SellanexLayout.LowerLeftLayout, Resources.LowerLeftImage, null,
                                    Resources.LowerLeftLayoutTip),
                    new GalleryItem(SellanexLayout.LowerMiddleLayout, Resources.LowerMiddleImage, null,
                                    Resources.LowerMiddleLayoutTip),
                    new GalleryItem(SellanexLayout.LowerRightLayout, Resources.LowerRightImage, null,
                                    Resources.LowerRightLayoutTip),
                    new GalleryItem(customLayout, Resources.CustomImage, null, Resources.CustomLayoutTip)
                };
        }

        public ImageLayoutGallery()
        {
            // Sets a popup minimum of four items per row.
            PopupMinimumItemsInRowCount = 4;
            Items.AddRange(_imageLayouts);
            // Selects the upper-left layout, the first array entry.
            SelectedItem = Items[0];
        }
    }
}
