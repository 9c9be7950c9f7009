/*
 * Ribbon gallery whose items carry layout objects as their Data. The selected layout is read from
 * and written to the selected item, and one static custom layout is shared by every gallery.
 */
using Elegant.Ui;

namespace TeltaDex
{
    internal class LayoutGallery : Gallery
    {
        /// <summary>
        /// Static, so every gallery and SetupCustomLayout share this one instance. It is a
        /// different object from SellanexLayout.CustomLayout.
        /// </summary>
        protected static SellanexCustomLayout customLayout = new SellanexCustomLayout();

        /// <summary>
        /// Compares by reference, so this is true only when the selected item's Data is this shared
        /// instance.
        /// </summary>
        public bool IsCustomLayoutSelected => SelectedLayout!=null && SelectedLayout == customLayout;

        public SellanexLayout SelectedLayout
        {
            get
            {
                var galleryItem = (GalleryItem)SelectedItem;
                if (galleryItem == null)
                    return null;
                // The cast throws InvalidCastException if an item's Data is not a SellanexLayout.
                return (SellanexLayout)galleryItem.Data;
            }
            // Matches by Kind, not by reference. An item whose Data is not a SellanexLayout also
            // matches, and when nothing matches the selection is left unchanged.
            set
            {
                foreach (GalleryItem galleryItem in Items)
                {
                    var layout = galleryItem.Data as SellanexLayout;
                    if (layout != null && layout.Kind != value.Kind)
                        continue;
                    SelectedItem = galleryItem;
                    EnsureItemVisible(galleryItem);
                    return;
                }
            }
        }

        protected LayoutGallery()
		{
			MaximumItemsInRowCount = 3;
			MinimumItemsInRowCount = 1;
			ItemWidth = 78;
			ItemHeight = 62;
			InteractionMode = GalleryInteractionMode.ButtonClick;
			InformativenessMinimumLevel = "Elegant.Ui.RibbonGroupGalleryInformativenessLevel:Expanded";
		}

        public void SetupCustomLayout(SellanexPosition position)
        {
            // SellanexPosition is a struct, so the value is copied in. Because the target is the
            // shared instance, every gallery listing it sees the new position.
            customLayout.Position = position;
        }

    }
}
