/*
 * Shows a gallery of watermark images split into a built-in category and a recent category. The
 * static GenerateItems builds a shared list of three built-in images and up to nine images from
 * the recent-images folder. It must run before any instance is created outside design mode,
 * because the constructor reads that list and the categories from static fields. Browsing copies
 * the chosen file into the recent folder under a new name and selects it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elegant.Ui;
using Font=System.Drawing.Font;
using Point=System.Drawing.Point;
using Size=System.Drawing.Size;

namespace TeltaDex
{
	internal class WatermarkImagesGallery : Gallery
	{
		const int MaxRecentImageFilesCount = 9;

		static readonly FileFormat Format = FileFormat.Images;
		
		/// <summary>
		/// Counts items by category name, so it covers recent entries whether they were loaded at
		/// startup or added by browsing.
		/// </summary>
		int RecentImagesCount {
			get {
				int count = 0;
				foreach (GalleryItem item in Items)
				{
					if (item.CategoryName == _recentCategory.Name) {
						count++;
					}
				}
				return count;
			}
		}

		public Image SelectedImage {
			get {
				return ExtractImageFromItem(SelectedItem);
			}
		}

		public Image HoveredImage {
			get {
				return ExtractImageFromItem(HoveredItem);
			}
		}

		public WatermarkImagesGallery()
		{
			MaximumItemsInRowCount = 3;
			MinimumItemsInRowCount = 1;
			PopupMinimumItemsInRowCount = 4;

			ItemContentBackgroundColor = Color.LightSkyBlue;

			ItemWidth = 78;
			ItemHeight = 62;

			// Stops after the layout settings in design mode, so the static items and categories
			// are not touched in the designer.
			if (Control.IsInDesignMode) { return; }

			InitializeItemCategories();
			InitializePopupItems();

			Items.AddRange(_items.ToArray());
			// Items[0] is the first built-in image, since GenerateItems adds the built-in entries
			// before the recent ones.
			SelectedItem = Items[0];
		}

		Button _browseImagesButton;

		protected void InitializeItemCategories()
		{
			ItemCategories.AddRange(new GalleryItemCategory[] {
				_builtInCategory,

				_recentCategory
			});
		}

		protected void InitializePopupItems()
		{
			_browseImagesButton = new Elegant.Ui.Button() {
				Id = "d8e63897-3921-4ab6-b17a-e846e00822d5",
				Location = new System.Drawing.Point(0, 0),
				Name = "BrowseImagesButton",
				Size = new System.Drawing.Size(138, 23),
				TabIndex = 3,
				Text = Properties.Resources.WatermarkImagesGallery_BrowseImages
			};
			_browseImagesButton.Click += BrowseImagesButton_Click;

			Popup.Items.AddRange(new System.Windows.Forms.Control[] {
				_browseImagesButton
			});
		}

		static GalleryItemCategory _builtInCategory;
		static GalleryItemCategory _recentCategory;

		static List<GalleryItem> _items;

		public static void GenerateItems()
		{
			_items = new List<GalleryItem>();

			_builtInCategory = new GalleryItemCategory("BuiltInWatermarkImages", Properties.Resources.WatermarkImagesGallery_BuiltIn, false, true, Properties.Resources.BuiltInImagesCategory);

			Image image = Properties.Resources.ConfidentialWatermark;
			string info = Helper.GetImageInfo(image);
			_items.Add(new GalleryItem(Helper.BuiltInImagesDir + "ConfidentialWatermark.png", image, null, info, _builtInCategory.Name));

			image = Properties.Resources.TopSecretWatermark;
			info = Helper.GetImageInfo(image);
			_items.Add(new GalleryItem(Helper.BuiltInImagesDir + "TopSecretWatermark.png", image, null, info, _builtInCategory.Name));

			image = Properties.Resources.UrgentWatermark;
			info = Helper.GetImageInfo(image);
			_items.Add(new GalleryItem(Helper.BuiltInImagesDir + "UrgentWatermark.png", image, null, info, _builtInCategory.Name));

			var files = Helper.FindFilesInDirectory(Helper.RecentWatermarkImagesDir, Format);

			_recentCategory = new GalleryItemCategory("RecentWatermarkImages",
				Properties.Resources.WatermarkImagesGallery_Recent, true, true, Properties.Resources.RecentImagesCategory);

			// counter is raised before the check, so the loop stops right after the ninth file;
			// with 12 files, only the first 9 returned are loaded.
			int counter = 0;
		
			foreach (System.IO.FileInfo file in files)
			{
				counter++;

				string filePath = file.FullName;
				Image img = Helper.FromFile(filePath);
				info = Helper.GetImageInfo(img);

				_items.Add(new GalleryItem(filePath, img, null, info, _recentCategory.Name));

				if (counter == MaxRecentImageFilesCount) {
					break;
				}
			}
		}

		void AddImage(string path)
		{
			GalleryItem item = null;

			// A path that does not exist is ignored without any message.
			if (!System.IO.File.Exists(path))
				return;

			// When full, removes the recent item nearest the end, and its copy in the recent images
			// folder, before the new one is inserted at the front.
			if (RecentImagesCount == MaxRecentImageFilesCount) {
				for (int index = Items.Count - 1; index >= 0; index--) {
					GalleryItem otherItem = (GalleryItem) Items[index];
					if (_recentCategory != null && otherItem.CategoryName == _recentCategory.Name) {
						Items.RemoveAt(index);
						System.IO.File.Delete((string) otherItem.Data);
						break;
					}
				}
			}

			Image image = Helper.FromFile(path);
			// The copy gets a new GUID name but keeps the source's extension, so picking the same
			// file twice gives two recent entries.
			string recentImagePath = Helper.RecentWatermarkImagesDir + System.Guid.NewGuid() +
				System.IO.Path.GetExtension(path);

			if (!System.IO.File.Exists(recentImagePath)) {
				image.Save(recentImagePath);
			}

			string info = Helper.GetImageInfo(image);

			item = new GalleryItem(recentImagePath, image, null, info, _recentCategory.Name);

			// New entries go to the front, so eviction from the end removes the recent entries
			// that were added or loaded earliest.
			Items.Insert(0, item);

			SelectedItem = item;
			EnsureItemVisible(item);
		}

		void BrowseImagesButton_Click(object sender, EventArgs e)
		{
			// Only the first path handed to the callback is added.
			FilesSelectorWrapper.GetFiles(FileFormat.Images.SimpleFilterString, false, (string[] items) =>
			{
				AddImage(items[0]);
			});
		}

		Image ExtractImageFromItem(object item)
		{
			if (item == null || !(item is GalleryItem)) {
				return null;
			}

			GalleryItem galleryItem = (GalleryItem)item;
			return galleryItem.Image;
		}

		public void SetSelectedImage(string imageFilePath)
		{
			// Compares Data paths case-insensitively across both categories, so a built-in path
			// such as BuiltInImagesDir plus ConfidentialWatermark.png selects that entry without
			// reading any file.
			foreach (GalleryItem item in Items) {
				string filePath = (string) item.Data;
				if (filePath.Equals(imageFilePath, StringComparison.OrdinalIgnoreCase)) {
					SelectedItem = item;
					EnsureItemVisible(item);
					return;
				}
			}

			// An unmatched path goes through AddImage, which copies the file into the recent
			// folder and selects the copy.
			AddImage(imageFilePath);
		}
	}
}
