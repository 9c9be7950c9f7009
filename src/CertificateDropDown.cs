/*
 * Lists certificates from the system store as toggle items in a drop-down and tracks one default
 * certificate. It also supplies the item classes and a split button that keeps its menu in step
 * with a list of attached items. Certificate items keep the full subject as their stored text,
 * show only the part after "CN=", and count as valid only while the store still contains that
 * subject. The split button rebuilds its popup each time it opens and whenever SelectedItem is
 * set, dropping items that are no longer valid and falling back to one placeholder button when
 * none remain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Elegant.Ui;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using TeltaDex.Properties;

namespace TeltaDex
{
	/// <summary>
	/// Refreshing loads every certificate in the store into the menu; the chosen default is kept in
	/// _defaultCertificate and exposed through DefaultCertificate and IsValid.
	/// </summary>
	public class CertificateDropDown : SellanexDropDown
	{
		#region Fields

		private const string ImportCertificateInInternetExplorerOnlineHelpUrl = "https://certificates.example/ca/Help/?kbid=031015";

		/// <summary>
		/// Created in InitializeComponents and assigned to Popup.
		/// </summary>
		private PopupMenu _certificatesMenu;

		/// <summary>
		/// Null until a valid certificate is chosen or RefreshMenuItems picks the first attached
		/// item; cleared again once the certificate leaves the store or no items remain.
		/// </summary>
		private CertificateDropDownItem _defaultCertificate;

		/// <summary>
		/// Read anew on each access, so it follows whichever page Global reports as current.
		/// </summary>
		private static SellanexRibbonPage HostPage
		{
			get { return Global.CurrentPage; }
		}

		#endregion Fields

		#region Properties

		public CertificateDropDownItem DefaultCertificate
		{
			get
			{
				// Reading the property also validates it: a default whose subject has left the
				// store is dropped, the selection text cleared and the host page updated, so
				// callers get null instead of a stale certificate.
				if (_defaultCertificate != null && !_defaultCertificate.IsValid)
				{
					_defaultCertificate = null;
					SelectedItem = string.Empty;

					if (HostPage != null)
						HostPage.UpdatePage();
				}

				return _defaultCertificate;
			}
			set
			{
				// An invalid certificate is ignored and the previous default stays in place.
				if (!value.IsValid)
					return;

				// A new default is added to the menu and its CN text becomes the selected item;
				// assigning the current default again only rewrites the field.
				if (value != _defaultCertificate)
				{
					AddItem(value);
					SelectedItem = value.Text;
				}

				_defaultCertificate = value;
			}
		}

		/// <summary>
		/// Unlike DefaultCertificate, this check has no side effects: a stale default is neither
		/// cleared nor does the page update.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return _defaultCertificate != null && _defaultCertificate.IsValid;
			}
		}

		#endregion Properties

		#region Constructor(s)

		public CertificateDropDown()
		{
			InitializeComponents();

			Name = "CertificateDropDown";
		}

		#endregion Constructor(s)

		#region Methods

		/// <summary>
		/// A certificate no longer in the store is reported with the ItemNotFound message, while a
		/// valid one becomes the default. The host page is updated in both cases.
		/// </summary>
		private void SelectCertificate(CertificateDropDownItem certItem)
		{
			if (!certItem.IsValid)
			{
				if (certItem == DefaultCertificate) // need to update items to match any changes made in Windows' Certificate Manager?
					RefreshMenuItems();

				Global.MainWindow.ShowError(string.Format(Resources.ItemNotFound, certItem.Text));
			}
			else
				DefaultCertificate = certItem;

			HostPage.UpdatePage();
		}

		/// <summary>
		/// Expects sender to be a ToggleButton whose Tag holds the CertificateDropDownItem; any
		/// other sender makes the casts throw.
		/// </summary>
		private void CertificateItemClick(object sender, EventArgs e)
		{
			var toggleButton = (ToggleButton)sender;
			var cert = (CertificateDropDownItem)toggleButton.Tag;

			SelectCertificate(cert);
		}

		/// <summary>
		/// Sets fixed layout values and attaches a new PopupMenu, opening below and left-aligned,
		/// as this control's popup. Its settings go between BeginInit and EndInit.
		/// </summary>
		private void InitializeComponents()
		{
			_certificatesMenu = new PopupMenu();

			((ISupportInitialize)(_certificatesMenu)).BeginInit();

			Id = "a184c9d1-dd8d-484b-88cb-df57f22c1a09";
			Location = new Point(218, 50);
			MaxItemsCount = 10;
			Popup = _certificatesMenu;
			Size = new Size(211, 24);
			TabIndex = 5;
			Text = Resources.CertificateDropDown_SelectCertificate;

			_certificatesMenu.PlacementMode = Elegant.Ui.PopupPlacementMode.BottomLeft;
			_certificatesMenu.Size = new Size(100, 100);

			((ISupportInitialize)(_certificatesMenu)).EndInit();
		}

		/// <summary>
		/// Adds one item per certificate in the store, each wired to CertificateItemClick.
		/// </summary>
		private void LoadSystemCertificates()
		{
			var certs = SystemCertificateStore.SystemCertificates;

			foreach (var cert in certs)
			{
				// Each certificate's full Subject becomes the item's stored name.
				var ddi = new CertificateDropDownItem(this, cert.Subject, CertificateItemClick);

				AddItem(ddi);
			}
		}

		/// <summary>
		/// Loads the store and lets the base rebuild the menu, then makes sure a default exists.
		/// With no menu items or no attached items, the default is cleared and an information
		/// message offers the online help page. Otherwise the first attached item becomes the
		/// default when none is set.
		/// </summary>
		public override void RefreshMenuItems()
		{
			LoadSystemCertificates();
			// Certificates that have left the store drop out before the checks below.
			base.RefreshMenuItems();

			if (DropDownMenuItems.Count == 0 || AttachItems.Count == 0)
			{
				_defaultCertificate = null;

				Global.MainWindow.ShowInformation(Resources.NoDigitalCertificates, () => Helper.OpenUrl(ImportCertificateInInternetExplorerOnlineHelpUrl));

				return;
			}

			if (_defaultCertificate == null)
			{
				var item = (CertificateDropDownItem)AttachItems[0];

				_defaultCertificate = item;
				// Written to the selectedItem field directly, not through the SelectedItem
				// property.
				selectedItem = item.Text;

				HostPage.UpdatePage();
			}

			// Rebuilds again now that a default has been chosen.
			base.RefreshMenuItems();
		}

		#endregion Methods
	}

	/// <summary>
	/// A menu entry identified by its Text. In this base class Text is a path, valid only while a
	/// file or directory exists there.
	/// </summary>
	public class SellanexDropDownItem
	{
		#region Fields

		/// <summary>
		/// The constructors add ClickThrough first and then any handler passed in, so the caller's
		/// handler runs after the selection has been copied to the drop-down.
		/// </summary>
		public readonly EventHandler Click;

		private readonly SellanexDropDown _sellanexDropDown;

		protected string text;

		#endregion Fields

		#region Properties

		public virtual bool IsValid
		{
			get
			{
				// Empty text is invalid; otherwise "C:\Temp", for example, is valid only while
				// that folder or a file of that name exists.
				return !string.IsNullOrEmpty(Text) && (System.IO.File.Exists(Text) || System.IO.Directory.Exists(Text));
			}
		}

		/// <summary>
		/// Ignores senders other than ToggleButton; the button's Tag must hold the item it was
		/// built from.
		/// </summary>
		private void ClickThrough(object sender, EventArgs e)
		{
			if (!(sender is ToggleButton))
				return;

			var btn = (ToggleButton)sender;
			var ddi = (SellanexDropDownItem)btn.Tag;

			_sellanexDropDown.SelectedItem = ddi.Text;
		}

		public virtual string Text
		{
			get { return text; }
			protected set
			{
				text = value;
			}
		}

		#endregion Properties

		#region Constructor(s)

		/// <summary>
		/// The public constructor chains here, so Click begins with ClickThrough for every item.
		/// </summary>
		private SellanexDropDownItem(SellanexDropDown sellanexDropDown)
		{
			_sellanexDropDown = sellanexDropDown;
			Text = string.Empty;

			Click += ClickThrough;
		}

		public SellanexDropDownItem(SellanexDropDown sellanexDropDown, string text, EventHandler clickHandler)
			: this(sellanexDropDown)
		{
			Text = text;

			if (clickHandler != null)
				Click += clickHandler;
		}

		#endregion Constructor(s)

		#region Methods

		/// <summary>
		/// Two items are equal when their Text matches. For certificate items that is the text
		/// after "CN=", so subjects "O=Y, CN=A" and "O=Z, CN=A" both give "A" and count as equal.
		/// </summary>
		private bool Equals(SellanexDropDownItem rhs)
		{
			if (rhs == null)
				return false;

			return Text == rhs.Text;
		}

		/// <summary>
		/// Null or empty never matches, even when Text is empty.
		/// </summary>
		public bool Equals(string str)
		{
			return !string.IsNullOrEmpty(str) && str == Text;
		}

		public override bool Equals(object obj) // actually compares Text
		{
			if (obj == null || !(obj is SellanexDropDownItem))
				return false;

			return Equals((SellanexDropDownItem)obj);
		}

		public override int GetHashCode()
		{
			// Only the Text, as in equality, so equal items hash alike.
			return Text.GetHashCode();
		}

		#endregion Methods
	}

	/// <summary>
	/// Keeps the certificate subject in the base text field and loads the chain and private key
	/// from the system store on first access.
	/// </summary>
	public class CertificateDropDownItem : SellanexDropDownItem
	{
		#region Fields

		/// <summary>
		/// Password used for both the PFX export and the immediate re-read in GetCertificates.
		/// </summary>
		private const string DefaultExportPassword = "Sellanex";

		private X509Certificate[] _certificates;
		private AsymmetricKeyParameter _privateKey;

		#endregion Fields

		#region Properties

		public override string Text
		{
			get
			{
				// The display text is whatever follows the first "CN=" in the subject. With no
				// "CN=", IndexOf returns -1 and the first two characters are dropped; for
				// example "O=X" would show "X".
				int commonNameStartIndex = text.IndexOf("CN=");
				return text.Substring(commonNameStartIndex + "CN=".Length);
			}
		}

		/// <summary>
		/// The full subject used for store lookups, unlike the shortened Text.
		/// </summary>
		public string CertificateName
		{
			get { return text; }
		}

		/// <summary>
		/// Looks the full subject up in the store instead of the base class's file check.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				return SystemCertificateStore.Contains(text);
			}
		}

		/// <summary>
		/// Loaded together with Certificates. It stays null when the certificate is gone or export
		/// or parsing fails, and each later read then retries the load.
		/// </summary>
		public AsymmetricKeyParameter PrivateKey
		{
			get
			{
				if (_privateKey == null)
					GetCertificates();

				return _privateKey;
			}
		}

		public X509Certificate[] Certificates
		{
			get
			{
				if (_certificates == null)
					GetCertificates();

				return _certificates;
			}
		}

		#endregion Properties

		#region Constructor(s)

		/// <summary>
		/// The base receives an empty string and the subject, e.g. "CN=Signer, O=Org", is written
		/// to the field afterwards.
		/// </summary>
		public CertificateDropDownItem(CertificateDropDown certDropDown, string certName, EventHandler clickHandler)
			: base(certDropDown, string.Empty, clickHandler)
		{
			text = certName;
		}

		#endregion Constructor(s)

		#region Methods

		/// <summary>
		/// Does nothing when the subject has left the store.
		/// </summary>
		private void GetCertificates()
		{
			if (!IsValid)
				return;

			var cert = SystemCertificateStore.GetCertificate(text);
			// The certificate is exported with its private key as PFX so that BouncyCastle can
			// read both the chain and the key. A key that may not be exported leaves both null.
			byte[] data;
			try
			{
				data = cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx, DefaultExportPassword);
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				return;
			}

			// Sets the chain here; LoadPfxCertificate sets _privateKey as a side effect.
			_certificates = LoadPfxCertificate(data, DefaultExportPassword);
		}

		/// <summary>
		/// Any failure while parsing yields a null chain. The key is assigned only after the PFX
		/// has been parsed.
		/// </summary>
		private X509Certificate[] LoadPfxCertificate(byte[] data, string password)
		{
			try
			{
				var pfxCert = new PfxCertificate(data, password);
				_privateKey = pfxCert.Akp;

				return pfxCert.Chain;
			}
			catch
			{
				return null;
			}
		}

		#endregion Methods
	}

	/// <summary>
	/// Split button whose popup is rebuilt from _attachItems each time it opens or SelectedItem is
	/// set.
	/// </summary>
	[ToolboxItem(true)]
	public class SellanexSplitButton : SplitButton
	{
		#region Fields

		/// <summary>
		/// Items that were added and not yet found invalid; the menu buttons are rebuilt from this
		/// list.
		/// </summary>
		private readonly System.Collections.ObjectModel.Collection<SellanexSplitButtonItem> _attachItems;
		/// <summary>
		/// Text of the selected item; the matching menu button is created pressed.
		/// </summary>
		private string _selectedItem;

		/// <summary>
		/// Placeholder shown when no valid items remain; created once and reused.
		/// </summary>
		private Button _defaultMenuItem;

		#endregion Fields

		#region Properties

		protected SellanexSplitButton()
		{
			_selectedItem = string.Empty;

			_attachItems = new System.Collections.ObjectModel.Collection<SellanexSplitButtonItem>();

			IsPopupOpen = false;
			// Rebuilds the menu just before each opening, when the new value is true.
			IsPopupOpenChanging += (sender, e) =>
				{
					if (e.NewIsPopupOpenValue)
						RefreshMenuItems();
				};
		}

		/// <summary>
		/// Every assignment rebuilds the menu, which is how the pressed state moves to the new
		/// item.
		/// </summary>
		public string SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				RefreshMenuItems();
			}
		}

		private ListWithEvents<System.Windows.Forms.Control> DropDownMenuItems
		{
			get
			{
				// Assumes Popup is a PopupMenu; the cast throws otherwise.
				var popupMenu = (PopupMenu)Popup;

				return popupMenu.Items;
			}
		}

		public Button DefaultMenuItem
		{
			get { return _defaultMenuItem; }
			set
			{
				_defaultMenuItem = value;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// The first time, the placeholder copies the split button's text, command and small
		/// images.
		/// </summary>
		private void LoadDefaultMenuItem()
		{
			if (_defaultMenuItem == null)
			{
				_defaultMenuItem = new Button
				{
					Text = Text,
					CommandName = CommandName
				};

				_defaultMenuItem.SmallImages.Images.AddRange(SmallImages.Images.ToArray());
			}

			DropDownMenuItems.Add(_defaultMenuItem);
			// Clearing the field rather than the property avoids another RefreshMenuItems, which
			// would empty the menu and come straight back here.
			_selectedItem = string.Empty;
		}

		/// <summary>
		/// Invalid items are collected first and removed after the loop, because removing from
		/// _attachItems while enumerating it would throw. With "A" valid and "B" missing, only A
		/// gets a button and B leaves the list; with both missing, only the placeholder shows.
		/// </summary>
		protected virtual void RefreshMenuItems()
		{
			DropDownMenuItems.Clear();

			var removedItems = new List<SellanexSplitButtonItem>();
			foreach (var item in _attachItems)
			{
				if (item.IsValid)
					CreatePopupMenuItem(item);
				else
					removedItems.Add(item);
			}

			foreach (var item in removedItems)
				_attachItems.Remove(item);

			if (DropDownMenuItems.Count == 0)
				LoadDefaultMenuItem();
		}

		/// <summary>
		/// Items whose text already has a menu button are skipped, so duplicates by text appear
		/// once. Button names are the control name plus the current count, e.g. "Name0", "Name1".
		/// </summary>
		private void CreatePopupMenuItem(SellanexSplitButtonItem item)
		{
			if (Contains(item))
				return;

			if (!_attachItems.Contains(item))
				_attachItems.Add(item);

			var btn = new ToggleButton
			{
				Id = Helper.GenerateGuid(),
				Name = Name + DropDownMenuItems.Count,
				Pressed = item.Equals(_selectedItem),
				Text = item.Text
			};

			btn.Click += item.Click;
			// Tag carries the item so click handlers can recover it.
			btn.Tag = item;

			DropDownMenuItems.Add(btn);
		}

		private void AddItem(SellanexSplitButtonItem item)
		{
			CreatePopupMenuItem(item);
		}

		protected void AddItem(string item, EventHandler clickHandler)
		{
			var menuItem = new SellanexSplitButtonItem(this, item, clickHandler);
			AddItem(menuItem);
		}

		public void AddItems(IEnumerable<SellanexSplitButtonItem> items)
		{
			foreach (var item in items)
				CreatePopupMenuItem(item);
		}

		private bool Contains(SellanexSplitButtonItem item)
		{
			return Contains(item.Text);
		}

		/// <summary>
		/// Matches against the buttons currently in the menu, placeholder included, not against
		/// _attachItems.
		/// </summary>
		protected bool Contains(string item)
		{
			if (DropDownMenuItems.Count == 0)
				return false;

			foreach (Control menuItem in DropDownMenuItems)
				if (menuItem.Text == item)
					return true;

			return false;
		}

		/// <summary>
		/// A null sequence is ignored; each string becomes an item with the same handler.
		/// </summary>
		protected void AddStringArray(IEnumerable<string> items, EventHandler clickHandler)
		{
			if (items == null)
				return;

			foreach (var item in items)
			{
				var menuItem = new SellanexSplitButtonItem(this, item, clickHandler);
				CreatePopupMenuItem(menuItem);
			}
		}

		/// <summary>
		/// Returns the texts of valid items in the order they were added, without pruning the list.
		/// </summary>
		protected virtual string[] ToStringArray()
		{
			var result = new List<string>();

			foreach (var item in _attachItems)
				if (item.IsValid)
					result.Add(item.Text);

			return result.ToArray();
		}

		#endregion Methods
	}
}
