/*
 * Provides a ribbon drop-down that holds up to MaxItemsCount entries, kept both as item objects in
 * AttachItems and as ToggleButtons in the popup menu. AddItem, AddItems and AddStringArray all
 * lead to CreatePopupMenuItem, which skips text already in the menu and drops the oldest entry
 * once the cap is reached. Each time the popup is about to open, RefreshMenuItems rebuilds the
 * menu from AttachItems and prunes items whose IsValid is false. SellanexSplitButtonItem pairs a
 * text with click handlers for a split button: its Click first copies the clicked item's text into
 * the button's SelectedItem, and its equality and hash use the text alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using Elegant.Ui;

namespace TeltaDex
{
    [ToolboxItem(true)]
    public class SellanexDropDown : DropDown
    {
        /// <summary>
        /// Starts empty; the SelectedItem setter rebuilds the menu, so the pressed toggle follows
        /// this value.
        /// </summary>
        protected string selectedItem;
        /// <summary>
        /// Backing list of items in insertion order, capped at MaxItemsCount; the popup is rebuilt
        /// from it.
        /// </summary>
        protected readonly Collection<SellanexDropDownItem> AttachItems;
        
        protected SellanexDropDown()
        {
            selectedItem = string.Empty;
            MaxItemsCount = 10;
            //Refresh PopupMenu when user pops it.
            IsPopupOpen = false;
            // The menu is rebuilt only when the new state is open, so items that have turned
            // invalid are pruned just before they would be shown.
            IsPopupOpenChanging += delegate(object sender, IsPopupOpenChangingEventArgs e)
              {
                  if (e.NewIsPopupOpenValue) RefreshMenuItems();
              };
            AttachItems = new Collection<SellanexDropDownItem>();
        }

        public string SelectedItem
        {
            get { return selectedItem; }
            set { selectedItem = value; RefreshMenuItems(); }
        }

        /// <summary>
        /// Only derived classes can set the cap, and only this class can read it; the constructor
        /// sets it to 10.
        /// </summary>
        protected int MaxItemsCount { private get; set; }
        
        protected ListWithEvents<System.Windows.Forms.Control> DropDownMenuItems
        {
            get
            {
                // Popup must be a PopupMenu for this cast to succeed.
                var popupMenu = ((PopupMenu)Popup);
                return popupMenu.Items;
            }
        }

        public virtual void RefreshMenuItems()
        {
            // The menu is empty after Clear, so Contains does not skip the valid items being
            // re-added below.
            DropDownMenuItems.Clear();
            // Invalid items are removed after the loop, because changing AttachItems while
            // enumerating it would throw.
            var invalidItems = new List<SellanexDropDownItem>();
            foreach (var item in AttachItems)
            {
                if (item.IsValid) CreatePopupMenuItem(item);
                else invalidItems.Add(item);
            }
            foreach (var item in invalidItems)
            {
                AttachItems.Remove(item);   
            }
        }

        public void CreatePopupMenuItem(SellanexDropDownItem item)
        {
            // Duplicates are detected by text against the popup's controls, not against
            // AttachItems.
            if (Contains(item)) return;
            if (!AttachItems.Contains(item))
            {
                // At the cap, the oldest item at index 0 is dropped first; with a cap of 10, an
                // eleventh item evicts the first.
                if (AttachItems.Count == MaxItemsCount) AttachItems.RemoveAt(0);
                AttachItems.Add(item);
            }
            // The menu is capped on its own, separately from AttachItems.
            if (DropDownMenuItems.Count == MaxItemsCount) DropDownMenuItems.RemoveAt(0);
            var menu = new ToggleButton
                           {
                               Id = Helper.GenerateGuid(),
                               Name = Name + DropDownMenuItems.Count,
                               Pressed = item.Equals(selectedItem),
                               Text = item.Text
                           };
            menu.Click += item.Click;
            // The item is kept in Tag so that click handlers can recover it from the sender.
            menu.Tag = item;
            DropDownMenuItems.Add(menu);
        }

        public void AddItem(SellanexDropDownItem item)
        {
            CreatePopupMenuItem(item);
        }

        public void AddItem(string item, EventHandler clickHandler)
        {
            var menuItem = new SellanexDropDownItem(this, item, clickHandler);
            AddItem(menuItem);
        }

        public void AddItems(SellanexDropDownItem[] items)
        {
            foreach (var item in items)
            {
                CreatePopupMenuItem(item);
            }
        }

        public bool Contains(SellanexDropDownItem item)
        {
            return Contains(item.Text);
        }

        public bool Contains(string item)
        {
            if (DropDownMenuItems.Count == 0) return false;
            foreach (System.Windows.Forms.Control menu in DropDownMenuItems)
            {
                // Matching is an exact, case-sensitive comparison with each control's text.
                if (menu.Text == item) return true;
            }
            return false;
        }

        public void AddStringArray(string[] items, EventHandler clickHandler)
        {
            // A null array is ignored, but null entries inside it are still passed on as item
            // text.
            if (items == null) return;
            foreach (var str in items)
            {
                var menuItem = new SellanexDropDownItem(this, str, clickHandler);
                CreatePopupMenuItem(menuItem);
            }
        }

        /// <summary>
        /// Reads AttachItems rather than the menu, and skips invalid items without removing them.
        /// </summary>
        public virtual string[] ToStringArray()
        {
            var collection = new List<string>();
            foreach (var item in AttachItems)
            {
                if (item.IsValid) { collection.Add(item.Text); }
            }
            return collection.ToArray();
        }
    }

    /// <summary>
    /// Item for a SellanexSplitButton: a text plus a click delegate, with equality and hashing
    /// based on Text only.
    /// </summary>
    public class SellanexSplitButtonItem
    {
        /// <summary>
        /// The private constructor puts ClickThrough on this delegate first, so it runs before any
        /// handler passed in.
        /// </summary>
        public EventHandler Click;

        private readonly SellanexSplitButton sellanexSplitButton;

        public String Text { get; protected set; }

        private SellanexSplitButtonItem(SellanexSplitButton sellanexSplitButton)
        {
            this.sellanexSplitButton = sellanexSplitButton;
            Text = string.Empty;
            // Every public construction goes through this constructor, so ClickThrough is always
            // attached.
            Click += ClickThrough;
        }

        public SellanexSplitButtonItem(SellanexSplitButton sellanexSplitButton, string text,EventHandler clickHandler) : this(sellanexSplitButton)
        {
            Text = text;
            if (clickHandler != null) Click += clickHandler;
        }

        public bool IsValid
        {
            // Text must name a file or directory that exists when the property is read; each read
            // checks the file system again.
            get { return !String.IsNullOrEmpty(Text) && (System.IO.File.Exists(Text) || System.IO.Directory.Exists(Text)); }
        }

        private void ClickThrough(object sender, EventArgs e)
        {
            // Senders other than ToggleButton are ignored; the toggle's Tag is expected to hold
            // the item.
            if (!(sender is ToggleButton)) return;
            var toggleBtn = (ToggleButton) sender;
            var item = (SellanexSplitButtonItem)toggleBtn.Tag;
            sellanexSplitButton.SelectedItem = item.Text;
        }

        public bool Equals(SellanexSplitButtonItem rhs)
        {
            if (rhs == null) return false;
            return Text == rhs.Text;
        }

        public bool Equals(string str)
        {
            // Null or empty text never matches, even when Text is also empty.
            return !String.IsNullOrEmpty(str) && str == Text;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is SellanexSplitButtonItem)) return false;
            return Equals((SellanexSplitButtonItem)obj);
        }

        public override int GetHashCode()
        {
            // Only the text, as in equality, so equal items hash alike.
            return Text.GetHashCode();
        }
    }
}
