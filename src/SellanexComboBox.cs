/*
 * Adds hover tracking for drop-down entries to the library combo box. On the first drop-down, each
 * data item is paired with the popup control at the same position, stored in that control's Tag,
 * and its MouseEnter is listened to. Entering a control sets HoveredItem and raises
 * HoveredItemChanged. Closing the popup clears HoveredItem and raises the event again.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Elegant.Ui;

namespace TeltaDex
{
	/// <summary>
	/// Elegant.Ui Library doesn't intend to provide a ComboBox able to raise events when the mouse cursor
	/// is hovered over a specific item in the drop-down menu.
	/// 
	/// As for this problem, answers are as follows:
	/// 
	///  * Elegant.Ui.Control.MouseEnter: Workaround
	///  * Elegant.Ui.Control.MouseHover: Needs re-implementation
	///  * Elegant.Ui.Control.MouseMove: Not supported
	/// 
	/// For the answers, see http://www.elegantui.com/forum/showthread.php?tid=1040&pid=2725#pid2725
	/// </summary>
	internal class SellanexComboBox : Elegant.Ui.ComboBox
	{
		const string ComboBoxPopupItemTypeName = "ComboBoxDropDownListItem";

		DropDown _dropDownMenu;

		public event EventHandler HoveredItemChanged;

		/// <summary>
		/// Found lazily as the first DropDown among the child controls and then cached; the
		/// popup-open handler is attached once, when the cache is filled.
		/// </summary>
		DropDown DropDownMenu
		{
			get
			{
				if (_dropDownMenu == null)
				{
					foreach (System.Windows.Forms.Control control in Controls)
					{
						if (control is DropDown)
						{
							_dropDownMenu = (DropDown)control;
							break;
						}
					}

					_dropDownMenu.IsPopupOpenChanged += DropDownMenuIsPopupOpenChanged;
				}

				return _dropDownMenu;
			}
		}

		Popup PopupMenu {
			get {
				return (DropDownMenu != null
					? DropDownMenu.Popup
					: null);
			}
		}

		System.Windows.Forms.Control.ControlCollection PopupChildControls {
			get {
				if (PopupMenu == null)
					return null;

				var popupChild = PopupMenu.Child;
				return (popupChild != null
					? popupChild.Controls
					: null);
			}
		}

		/// <summary>
		/// Keeps only the children whose runtime type is named ComboBoxDropDownListItem, in child
		/// order; a new list is built on every read.
		/// </summary>
		protected Collection<Elegant.Ui.Control> PopupItems {
			get {
				var items = new System.Collections.ObjectModel.Collection<Elegant.Ui.Control>();
				foreach (Elegant.Ui.Control control in PopupChildControls)
				{
					var type = control.GetType();
					if (type.Name == ComboBoxPopupItemTypeName) {
						items.Add(control);
					}
				}
				return items;
			}
		}

		bool _mouseHoverEventHandlerInstalled = false;

		public object HoveredItem { get; private set; }

		protected override void OnDropDown()
		{
			base.OnDropDown();

			// The hover hooks are installed only once, so items added after the first drop-down
			// get no Tag and raise no hover event.
			if (_mouseHoverEventHandlerInstalled)
				return;

			_mouseHoverEventHandlerInstalled = true;

			InstallHoverHandlersForPopupItems();
		}

		private void DropDownMenuIsPopupOpenChanged(object sender, EventArgs e)
		{
			if (_dropDownMenu.IsPopupOpen)
				return;

			HoveredItem = null;

			if (HoveredItemChanged == null)
				return;

			HoveredItemChanged(this, new EventArgs());
		}

		private void InstallHoverHandlersForPopupItems()
		{
			// Pairing relies on Items and PopupItems sharing one order: item 0 goes to popup
			// control 0, item 1 to control 1, and so on.
			int index = 0;
			foreach (var item in Items)
			{
				Elegant.Ui.Control control = PopupItems[index++];

				control.Tag = item;
				control.MouseEnter += PopupItemMouseHover;
			}
		}

		private void PopupItemMouseHover(object sender, EventArgs e)
		{
			Elegant.Ui.Control control = sender as Elegant.Ui.Control;
			HoveredItem = control.Tag;

			if (HoveredItemChanged != null)
				HoveredItemChanged(this, new EventArgs());
		}
	}
}
