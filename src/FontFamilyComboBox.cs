/*
 * Lists every installed font family, draws each name in a sample of that family, and offers
 * append-style autocomplete from the same names. While the user types, a matching entry is
 * highlighted in the open list. SupposedIndex reports an entry, and raises SupposedIndexChanged,
 * only when the typed text matches that entry exactly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elegant.Ui;
using Font = System.Drawing.Font;

namespace TeltaDex
{
	internal class FontFamilyComboBox : SellanexComboBox
	{
		public event EventHandler SupposedIndexChanged;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ComboBoxItemCollection Items
		{
			get { return base.Items; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		int ItemHeight
		{
			get { return base.ItemHeight; }
			set { base.ItemHeight = value; }
		}

		int _supposedIndex;
		public int SupposedIndex
		{
			get { return _supposedIndex; }
			private set {
				_supposedIndex = value;
				if (SupposedIndexChanged != null) SupposedIndexChanged(this, new EventArgs());
			}
		}

		public FontFamilyComboBox()
		: base()
		{
			// Starts at -1, the value that means no typed text matches a family exactly.
			_supposedIndex = -1;

			DrawMode = DrawMode.OwnerDrawFixed;
			ItemHeight = ContentScale.ScaleHeight(30);

			DisplayMember = "Name";
			DropDownHeight = 200;
			DropDownWidth = 300;

			TextEditor.TextChanged += TextEditorTextChanged;

			ItemScreentipTextPropertyName = "Name";

			AutoCompleteMode = AutoCompleteMode.Append;
			AutoCompleteSource = AutoCompleteSource.CustomSource;

			AutoCompleteStringCollection stringCollection = new AutoCompleteStringCollection();

			foreach (FontFamily family in FontFamily.Families)
			{
				stringCollection.Add(family.Name);
			}

			AutoCompleteCustomSource = stringCollection;

			DataSource = FontFamily.Families;
		}

		protected override void OnDropDown()
		{
			base.OnDropDown();
			WinApi.SetFocus(TextEditor.Handle);
		}

		protected override void OnDrawItem(DrawComboBoxItemEventArgs e)
		{
			if (e.IsSelected) {
				e.PaintSelectedBackground();
			} else {
				e.PaintNormalBackground();
			}

			// For Cambria Math the sample is drawn with the previous entry's family, but the text
			// still shows the Cambria Math name.
			FontFamily fontFamily = (FontFamily)base.Items[e.ItemIndex];
			string fontName = fontFamily.Name;
			if (fontName == "Cambria Math") {
				fontFamily = (FontFamily)base.Items[e.ItemIndex - 1];
			}
			using (Font sampleFont = CreateSampleFont(fontFamily, 12)) {
				TextRenderer.DrawText(e.Graphics, fontName, sampleFont, e.BoundsRelativeToPopup, e.TextColor, TextFormatFlags.VerticalCenter);
			}
		}

		/// <summary>
		/// Enum.GetValues returns styles in value order, so Regular is tried first, then Bold,
		/// Italic, Underline and Strikeout. A family with no Regular face but a Bold one is sampled
		/// in Bold. A family with no available style falls back to this control's own font family.
		/// </summary>
		Font CreateSampleFont(FontFamily fontFamily, float size)
		{
			FontStyle[] styles = (FontStyle[])Enum.GetValues(typeof(FontStyle));
			FontStyle? fontStyle = null;
			foreach (FontStyle style in styles)
			{
				if (fontFamily.IsStyleAvailable(style))
				{
					fontStyle = style;
					break;
				}
			}

			if (!fontStyle.HasValue)
			{
				return new Font(Font.FontFamily, size);
			}

			return new Font(fontFamily, size, fontStyle.Value);
		}

		void TextEditorTextChanged(object sender, EventArgs e)
		{
			// Resets the field rather than the property, so losing a match raises no
			// SupposedIndexChanged; the event fires only below, on an exact match.
			_supposedIndex = -1;

			string text = TextEditor.Text;

			if (string.IsNullOrEmpty(text)) {
				return;
			}

			int index = FindString(text);

			if (index == -1) {
				return;
			}

			// This first lookup only moves the highlight in an open list and never sets
			// SupposedIndex.
			if (DroppedDown) {
				EnsureItemIsVisibleInDropDown(index);
				PopupItems[index].Select();
			}

			index = FindStringExact(text);

			if (index != -1) {
				SupposedIndex = index;
			}
		}
	}
}
