/*
 * Offers an editable list of preset font sizes from 12 to 144. Keystrokes are filtered so that
 * typed sizes stay numeric unless Ctrl or Alt is held.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elegant.Ui;

namespace TeltaDex
{
	internal class FontSizeComboBox : SellanexComboBox
	{
		public FontSizeComboBox() : base()
		{
			Editable = true;

			DataSource = new float[] { 12, 18, 24, 36, 48, 72, 96, 120, 144 };
		}

		/// <summary>
		/// These re-declarations hide the inherited members from designer serialization, so the
		/// designer does not write them out; DataSource is also made private to this class.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		]
		public string CommandName {
			get { return base.CommandName; }
			set { base.CommandName = value; }
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)
		]
		public ComboBoxItemCollection Items
		{
			get { return base.Items; }
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)
		]
		public new object SelectedItem
		{
			get { return base.SelectedItem; }
			set { base.SelectedItem = value; }
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)
		]
		public new object SelectedValue
		{
			get { return base.SelectedValue; }
			set { base.SelectedValue = value; }
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)
		]
		private new object DataSource
		{
			get { return base.DataSource; }
			set { base.DataSource = value; }
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			System.Globalization.NumberFormatInfo numberFormatInfo = 
				System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
			string decimalSeparator = numberFormatInfo.NumberDecimalSeparator;
			string groupSeparator = numberFormatInfo.NumberGroupSeparator;

			char keyChar = e.KeyChar;
			string keyInput = keyChar.ToString();

			// Digits, Backspace and the current culture's decimal and group separators pass
			// through. Under en-US, typing 12.5 is allowed, but a letter is not.
			if (Char.IsDigit(keyChar)
				|| keyInput.Equals(decimalSeparator)
				|| keyInput.Equals(groupSeparator)
				|| keyChar == (char)Keys.Back)
			{
				return;
			}

			// Other characters are swallowed only when neither Ctrl nor Alt is held, so key
			// combinations such as Ctrl+V still reach the base control.
			if ((ModifierKeys & (Keys.Control | Keys.Alt)) == 0)
			{
				e.Handled = true;
			}
		}
	}
}
