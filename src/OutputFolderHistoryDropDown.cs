/*
 * Keeps a history of output folders in a split button's menu, persisted as XML in the user's
 * roaming application data folder. The file is read once per instance, on first need, keeping only
 * folders that still exist; Save writes the valid items back and marks the default with an
 * attribute. Clicking a history item makes it the default, and the main button opens a folder
 * picker whose choice is added and made the default. When the default folder has disappeared, the
 * user is told and My Documents takes its place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex
{
	internal class OutputFolderHistoryDropDown : SellanexSplitButton
	{
		#region Fields

		private readonly string _outputFolderHistoryPath = Path.Combine(RoamingDirectory, "OutputFolderHistory.xml");

		private const string OutputFolderTag = "OutputFolder";
		private const string DefaultOutputFolderAttr = "Default";

		/// <summary>
		/// Null until Load runs; Load starts it at My Documents.
		/// </summary>
		private string _defaultOutputFolder;
		/// <summary>
		/// Set at the start of Load so the history file is read once per instance.
		/// </summary>
		private bool _historyLoaded;

		#endregion Fields

		#region Properties

		private static string RoamingDirectory
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Batch PDF Encrypt" + Path.DirectorySeparatorChar); }
		}

		public string DefaultOutputFolder
		{
			get
			{
				// Loads the history if needed. A vanished folder triggers an error, and My
				// Documents is added and selected in its place.
				if (_defaultOutputFolder == null)
					Load();

				if (_defaultOutputFolder == null) // sanity check; can't really use empty/null IO.Paths (ArgumentException)
					return null;

				if (!Directory.Exists(_defaultOutputFolder))
				{
					Global.MainWindow.ShowError(Resources.OutputFolderHistoryDropDown_FolderDoesNotExist);

					_defaultOutputFolder = Helper.MyDocuments;
					AddItem(_defaultOutputFolder, OutputFolderHistoryDropDownItemClick);
					SelectedItem = _defaultOutputFolder;
				}

				return _defaultOutputFolder;
			}
			private set
			{
				// Missing folders are ignored; a folder not yet on the menu is added before it
				// becomes the selected item.
				if (!Directory.Exists(value))
					return;

				if (_defaultOutputFolder != value && !Contains(value))
					AddItem(value, OutputFolderHistoryDropDownItemClick);

				_defaultOutputFolder = value;
				SelectedItem = _defaultOutputFolder;
			}
		}

		#endregion Properties

		#region Constructor(s)

		public OutputFolderHistoryDropDown()
		{
			ButtonClick += OutputFolderHistoryDropDownButtonClick;
		}

		#endregion Constructor(s)

		#region Methods

		protected override void RefreshMenuItems()
		{
			// The first popup opening fills the menu from the history file before the base
			// rebuild.
			Load();

			base.RefreshMenuItems();
		}

		private void Load()
		{
			if (_historyLoaded)
				return;

			_historyLoaded = true;

			_defaultOutputFolder = Helper.MyDocuments;
			var list = new List<string>();

			// Only a file that exists and is not locked is read; otherwise the history holds just
			// My Documents.
			if (Helper.CheckFileStatus(_outputFolderHistoryPath) == Helper.FileStatus.ExistsAndNotLocked)
			{
				var xmlDoc = new XmlDocument();
				// With a null resolver, external entities and DTDs named in the file are not
				// fetched.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(_outputFolderHistoryPath);

				var outputFolders = xmlDoc.GetElementsByTagName(OutputFolderTag);

				foreach (XmlElement outputFolder in outputFolders)
				{
					var folderText = outputFolder.InnerText;

					// Empty entries, ones already on the menu and folders that no longer exist are
					// skipped. If several entries are marked Default="true", the last one wins.
					if (string.IsNullOrEmpty(folderText))
						continue;

					if (Contains(folderText))
						continue;

					if (!Directory.Exists(folderText))
						continue;

					list.Add(folderText);

					if (outputFolder.GetAttribute(DefaultOutputFolderAttr) == "true")
						_defaultOutputFolder = folderText;
				}
			}

			// just in case!?
			if (!list.Contains(_defaultOutputFolder))
				list.Add(_defaultOutputFolder);

			AddStringArray(list.ToArray(), OutputFolderHistoryDropDownItemClick);

			// This re-enters RefreshMenuItems and Load, and the flag set above makes the second
			// Load return at once.
			SelectedItem = _defaultOutputFolder;
		}

		/// <summary>
		/// Writes nothing when no valid item remains, leaving any earlier file as it was. Otherwise
		/// it writes a Sellanex root with one OutputFolder element per path inside
		/// OutputFolderHistory.
		/// </summary>
		public void Save()
		{
			var saveItems = ToStringArray();

			if (saveItems.Length == 0)
				return;

			var xmlDoc = Helper.CreateXmlDocument();

			var rootElement = xmlDoc.CreateElement("Sellanex");
			xmlDoc.AppendChild(rootElement);

			var historyElement = xmlDoc.CreateElement("OutputFolderHistory");
			rootElement.AppendChild(historyElement);

			XmlElement outputFolderElement;
			foreach (var item in saveItems)
			{
				outputFolderElement = xmlDoc.CreateElement(OutputFolderTag);
				outputFolderElement.InnerText = item;

				if (item == _defaultOutputFolder)
					outputFolderElement.SetAttribute(DefaultOutputFolderAttr, "true");

				historyElement.AppendChild(outputFolderElement);
			}

			// Creates the roaming folder on first save so the document has a directory to be
			// written into.
			if (!Directory.Exists(RoamingDirectory))
				Directory.CreateDirectory(RoamingDirectory);

			xmlDoc.Save(_outputFolderHistoryPath);
		}

		/// <summary>
		/// The button's text is the folder path. A folder that has vanished is reported with
		/// ItemNotFound, while an existing one becomes the default.
		/// </summary>
		private void OutputFolderHistoryDropDownItemClick(object sender, EventArgs e)
		{
			var toggleButton = (ToggleButton)sender;
			var text = toggleButton.Text;

			if (!Directory.Exists(text))
			{
				if (text == DefaultOutputFolder)
					RefreshMenuItems();

				Global.MainWindow.ShowError(string.Format(Resources.ItemNotFound, text));

				return;
			}

			DefaultOutputFolder = text;
		}

		private void OutputFolderHistoryDropDownButtonClick(object sender, EventArgs e)
		{
			// The picker's first entry is used and empty or missing folders are ignored. Load runs
			// first so the history is on the menu before the new folder is added and made the
			// default.
			FolderSelectorWrapper.GetFolder(items =>
				{
					var folder = items[0];

					if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
						return;

					Load();

					AddItem(folder, OutputFolderHistoryDropDownItemClick);
					DefaultOutputFolder = folder;
				});
		}

		#endregion Methods
	}
}
