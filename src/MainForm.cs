/*
 * Builds the main window and coordinates its pages, the shared command bar, the file grid and the
 * notification bar. The constructor adds the pages to the ribbon, wires the command buttons to
 * ApplicationCommands and installs the actor's item handlers before the first page is loaded.
 * Status decides which commands are enabled, and UpdateRibbon recomputes that after files are
 * added, a page changes or a batch ends. Actor events and notifications go through RunOnWindow, so
 * they may come from other threads. The static ActionCancelled flag is cleared by Start, set by
 * Stop and read when all items finish.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Elegant.Ui;
using TeltaDex.Properties;
using Button = Elegant.Ui.Button;
using Label = System.Windows.Forms.Label;

namespace TeltaDex
{
    /// <summary>
    /// The main window: the ribbon with one tab a page, the shared commands under it, the file grid,
    /// the preview and the notifications.
    /// </summary>
    internal class MainForm : Form
    {
        public static bool ActionCancelled;

        public readonly Ribbon RibbonBar;
        public readonly SellanexGrid DataGrid;
        public readonly Previewer Previewer;
        /// <summary>
        /// After the first ChangePage this equals CurrentPage, because the constructor sets
        /// CurrentPage before calling it.
        /// </summary>
        public SellanexRibbonPage CurrentPage { get; private set; }
        public SellanexRibbonPage PreviousPage { get; private set; }
        /// <summary>
        /// True only while ChangePage loads the new page, notifies the pages and rebuilds the
        /// grid's cells.
        /// </summary>
        public bool TabPageChanging { get; private set; }
        /// <summary>
        /// Set back to Idle when all items finish; IsBusy, and through it UpdateRibbon and
        /// UpdateActButton, read it.
        /// </summary>
        public WorkStatus Status;

        private readonly FlowLayoutPanel _commandBar;
        private readonly OutputFolderHistoryDropDown _outputFolder;
        private readonly Panel _notification;
        private readonly PictureBox _notificationImage;
        private readonly Label _notificationText;
        private Action _notificationAction;

        public bool IsBusy
        {
            get { return Status == WorkStatus.Busy; }
        }

        public FileFormat Format
        {
            get { return CurrentPage.SourceFormat; }
        }

        public string OutputFolder
        {
            get { return _outputFolder.DefaultOutputFolder; }
        }

        public MainForm()
        {
            // Pages read the window and its grid while they are built.
            Global.MainWindow = this;
            Text = Global.AppName;
            Icon = (Icon)new ComponentResourceManager(typeof(MainForm)).GetObject("TeltaDex");
            MinimumSize = Global.MinimumSizeOfMainForm;
            // The window opens at its minimum width and 700 pixels high.
            Size = new Size(MinimumSize.Width, 700);

            DataGrid = new SellanexGrid { Dock = DockStyle.Fill };
            Previewer = new Previewer { Visible = false };
            RibbonBar = new Ribbon { Dock = DockStyle.Top };
            _commandBar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = Global.CommandBarHeight, WrapContents = false };
            _outputFolder = new OutputFolderHistoryDropDown { Text = Resources.MainForm_OutputFolderButton };
            _outputFolder.ScreenTip.Text = Resources.MainForm_OutputFolderButtonTip;
            _outputFolder.SmallImages.Images.Add(new ControlImage("Normal", Resources.SetFolder));

            _notificationImage = new PictureBox { Dock = DockStyle.Left, Width = 24, SizeMode = PictureBoxSizeMode.CenterImage };
            _notificationText = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Name = "NotificationText" };
            _notification = new Panel { Dock = DockStyle.Bottom, Height = 28, Visible = false, BorderStyle = BorderStyle.FixedSingle };
            _notification.Controls.Add(_notificationText);
            // Added after the label, the image is docked first and takes the left 24 pixels; the
            // label fills the rest and takes the clicks.
            _notification.Controls.Add(_notificationImage);
            _notificationText.Click += NotificationClick;

            InitializeCommands();
            AddPage(new EncryptPage(), Resources.MainForm_Encrypt);
            AddPage(new DecryptPage(), Resources.MainForm_Decrypt);
            AddPage(new SignPage(), Resources.MainForm_Sign);
            AddPage(new MergePage(), Resources.MainForm_Merge);
            AddPage(new SplitPage(), Resources.MainForm_Split);
            AddPage(new BurstPage(), Resources.MainForm_Burst);
            AddPage(new ImageToPdfPage(), Resources.MainForm_ImageToPdf);
            AddPage(new TextWatermarkPage(), Resources.MainForm_TextWatermark);
            AddPage(new ImageWatermarkPage(), Resources.MainForm_ImageWatermark);

            // WinForms docks the last-added control first, so the ribbon takes the top edge and
            // the command bar sits under it. The notification bar takes the bottom and the grid
            // fills what is left. The previewer, added first, is front-most in the z-order.
            Controls.Add(Previewer);
            Controls.Add(DataGrid);
            Controls.Add(_notification);
            Controls.Add(_commandBar);
            Controls.Add(RibbonBar);

            // The handlers are installed through the static
            // SellanexRibbonPage.InstallHandlersForActor, before any page is loaded.
            SellanexRibbonPage.InstallHandlersForActor(ItemStarted, ItemFinished, AllItemsFinished);
            // Because CurrentPage is set first, the first ChangePage sees the same page as
            // previous and current and calls OnTabPageChanged once.
            CurrentPage = (SellanexRibbonPage)RibbonBar.CurrentTabPage;
            CurrentPage.Load();
            DataGrid.Load();
            ChangePage();
            RibbonBar.CurrentTabPageChanged += (sender, e) => ChangePage();
            // Closing the window saves the output folder history.
            FormClosing += (sender, e) => Save();
        }

        private void AddPage(SellanexRibbonPage page, string caption)
        {
            page.Text = caption;
            RibbonBar.TabPages.Add(page);
        }

        private void CreateButton(RibbonGroup group, Command command, string text, Image image, string tip, EventHandler click)
        {
            // The button's Name starts as its text and is replaced by the command's name. With a
            // command, the click runs on Executed, so the Enabled values that UpdateRibbon and
            // UpdateMoveGroup set on ApplicationCommands govern the button. Feedback and Home page
            // have no command and use Click.
            var button = new Button { Text = text, Id = Helper.GenerateGuid(), Name = text };
            if (command != null)
            {
                button.CommandName = button.Name = command.Name;
                command.Executed += click;
            }
            else
            {
                button.Click += click;
            }
            button.LargeImages.Images.Add(new ControlImage("Normal", image));
            button.ScreenTip.Text = tip;
            group.Controls.Add(button);
        }

        private RibbonGroup CreateGroup(string text)
        {
            // Each group is 6 pixels shorter than the command bar, and the bar lays groups out
            // left to right without wrapping.
            var group = new RibbonGroup { Text = text, Height = Global.CommandBarHeight - 6 };
            _commandBar.Controls.Add(group);
            return group;
        }

        private void InitializeCommands()
        {
            var files = CreateGroup(Resources.MainForm_AddFiles);
            CreateButton(files, ApplicationCommands.AddFiles, Resources.MainForm_AddFiles, Resources.AddFiles, null, AddFilesClick);
            CreateButton(files, ApplicationCommands.AddFolder, Resources.MainForm_AddFolder, Resources.AddFolder, null, AddFolderClick);
            // Removing or moving rows changes positions, so the Id column is refreshed; moving
            // also recomputes whether the selection can move further.
            CreateButton(files, ApplicationCommands.RemoveSelection, Resources.MainForm_RemoveSelection, Resources.Remove, Resources.MainForm_RemoveSelectionTip,
                (sender, e) => { DataGrid.RemoveSelection(); DataGrid.UpdateColumn(DataGrid.Id); });
            var move = CreateGroup(Resources.MainForm_MoveUp + " / " + Resources.MainForm_MoveDown);
            CreateButton(move, ApplicationCommands.MoveUp, Resources.MainForm_MoveUp, Resources.MoveUp, Resources.MainForm_MoveUpTip,
                (sender, e) => { DataGrid.MoveUpSelection(); DataGrid.UpdateColumn(DataGrid.Id); UpdateMoveGroup(); });
            CreateButton(move, ApplicationCommands.MoveDown, Resources.MainForm_MoveDown, Resources.MoveDown, Resources.MainForm_MoveDownTip,
                (sender, e) => { DataGrid.MoveDownSelection(); DataGrid.UpdateColumn(DataGrid.Id); UpdateMoveGroup(); });
            var action = CreateGroup(Resources.MainForm_Start + " / " + Resources.MainForm_Stop);
            // Start clears the flag before the page starts, so a Stop from an earlier run does not
            // mark this one as cancelled; Stop itself only sets the flag.
            CreateButton(action, ApplicationCommands.Start, Resources.MainForm_Start, Resources.Start, null,
                (sender, e) => { ActionCancelled = false; CurrentPage.StartAction(); });
            CreateButton(action, ApplicationCommands.Stop, Resources.MainForm_Stop, Resources.Stop, null, (sender, e) => ActionCancelled = true);
            CreateGroup(Resources.MainForm_OutputFolderButton).Controls.Add(_outputFolder);
            var help = CreateGroup(Resources.MainForm_Options);
            CreateButton(help, null, Resources.MainForm_Feedback, Resources.Feedback, null, (sender, e) => new FeedbackWindow().Show(this));
            CreateButton(help, null, Resources.MainForm_HomePage, Resources.HomePage, null, (sender, e) => Helper.OpenUrl(Global.HomePageUrl));
        }

        private void AddFilesClick(object sender, EventArgs e)
        {
            // The dialog's filter combines all of the current page's source formats, and the
            // chosen files go to AddItems.
            FilesSelectorWrapper.GetFiles(FileFormat.MergeFilterString(CurrentPage.SourceFormats), true, AddItems);
        }

        private void AddFolderClick(object sender, EventArgs e)
        {
            // Only the first chosen folder is used, and only the files directly inside it are
            // added, with no format filter at this point.
            FolderSelectorWrapper.GetFolder(folders =>
            {
                // As for the output folder, an empty or missing folder adds nothing.
                if (!string.IsNullOrEmpty(folders[0]) && Directory.Exists(folders[0]))
                    AddItems(Directory.GetFiles(folders[0]));
            });
        }

        internal void AddItems(string[] items)
        {
            DataGrid.AddItems(items);
            // Refreshes the command states so Remove, Move and Start reflect the new rows.
            UpdateRibbon();
        }

        /// <summary>
        /// Loads the new current page while TabPageChanging is set, so the grid rebuilds its cells for
        /// that page.
        /// </summary>
        private void ChangePage()
        {
            PreviousPage = CurrentPage;
            CurrentPage = (SellanexRibbonPage)RibbonBar.CurrentTabPage;
            TabPageChanging = true;
            CurrentPage.Load();
            // The page being left is notified only when the tab really changed.
            if (PreviousPage != CurrentPage)
                PreviousPage.OnTabPageChanged();
            CurrentPage.OnTabPageChanged();
            DataGrid.UpdateCells();
            TabPageChanging = false;
            // The preview belongs to the page that opened it.
            Previewer.Hide();
            UpdateRibbon();
        }

        public void UpdateRibbon()
        {
            // While busy, the ribbon, Add files, Add folder and the output folder are disabled,
            // and only Stop is enabled.
            RibbonBar.Enabled = !IsBusy;
            ApplicationCommands.AddFiles.Enabled = ApplicationCommands.AddFolder.Enabled = _outputFolder.Enabled = !IsBusy;
            ApplicationCommands.Stop.Enabled = IsBusy;
            UpdateMoveGroup();
            CurrentPage.UpdatePage();
            // Runs after CurrentPage.UpdatePage, so Start reflects the state that page just
            // refreshed.
            UpdateActButton();
        }

        public void UpdateActButton()
        {
            ApplicationCommands.Start.Enabled = !IsBusy && CurrentPage != null && CurrentPage.ReadyToAct;
        }

        public void UpdateMoveGroup()
        {
            // Remove needs a selection, and Move up and Move down need a selection that can move
            // that way; none of them is enabled while busy.
            ApplicationCommands.RemoveSelection.Enabled = !IsBusy && DataGrid.SelectionExists;
            ApplicationCommands.MoveUp.Enabled = !IsBusy && DataGrid.CanSelectionMoveUp;
            ApplicationCommands.MoveDown.Enabled = !IsBusy && DataGrid.CanSelectionMoveDown;
        }

        /// <summary>
        /// Places a control over the client area under the ribbon and the commands.
        /// </summary>
        public void FitClientControl(System.Windows.Forms.Control control)
        {
            // Turning AutoSize off keeps the copied bounds. Anchoring on all four sides makes the
            // control grow and shrink with the window, as the grid does.
            control.AutoSize = false;
            control.Bounds = DataGrid.Bounds;
            control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        public void Save()
        {
            _outputFolder.Save();
        }

        private void RunOnWindow(Action action)
        {
            // BeginInvoke queues the action without waiting, so a worker thread raising item
            // events is not blocked; on the window's thread the action runs at once.
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        private void ItemStarted(object sender, ProcessItemEventArgs e)
        {
            // Each started item gets a loading circle at its row index; ItemFinished passes the
            // whole event arguments to remove it.
            RunOnWindow(() => DataGrid.AddLoadingCircle(e.Index));
        }

        private void ItemFinished(object sender, ProcessItemEventArgs e)
        {
            RunOnWindow(() => DataGrid.RemoveLoadingCircle(e));
        }

        private void AllItemsFinished(object sender, ProcessItemEventArgs e)
        {
            RunOnWindow(() =>
            {
                // Status returns to Idle before UpdateRibbon so the commands are enabled again.
                // One message is then chosen: cancellation wins over errors, and success is shown
                // only when no item is left undone. Example: 3 done, 1 error, 0 undone and not
                // cancelled shows the error notification with count 1; 4 done, 0 errors, 1 undone
                // shows nothing.
                Status = WorkStatus.Idle;
                DataGrid.UpdateCells();
                UpdateRibbon();
                var report = e.Report;
                if (ActionCancelled)
                    ShowWarning(Resources.ActionCancelled);
                else if (report.ErrorItemsCount > 0)
                    ShowNotification(Resources.ErrorsOccurred, string.Format(Resources.ErrorHappened, CurrentPage.ActionName, report.ErrorItemsCount), Resources.Error, null);
                else if (report.UndoneItemsCount == 0)
                    ShowInformation(Resources.ActionDone);
            });
        }

        public void ShowError(SellanexException exception)
        {
            ShowError(exception.Message);
        }

        public void ShowError(string text)
        {
            ShowNotification(Resources.DefaultErrorNotificationTitle, text, Resources.Error, null);
        }

        public void ShowWarning(string text)
        {
            ShowNotification(Resources.DefaultWarningNotificationTitle, text, Resources.Warning, null);
        }

        public void ShowInformation(string text)
        {
            ShowInformation(text, null);
        }

        public void ShowInformation(string text, Action clickAction)
        {
            ShowNotification(Resources.DefaultInformationNotificationTitle, text, Resources.Information, clickAction);
        }

        /// <summary>
        /// Shows one notification at a time in the window, from any thread, without waiting for the
        /// user; a click hides it and runs its action.
        /// </summary>
        private void ShowNotification(string title, string text, Image image, Action clickAction)
        {
            RunOnWindow(() =>
            {
                _notificationImage.Image = image;
                // The title is trimmed and joined to the text with one space.
                _notificationText.Text = title.Trim() + " " + text;
                // The bar, as wide as the window, grows to the lines of the text.
                _notification.Height = Math.Max(28, TextRenderer.MeasureText(_notificationText.Text, _notificationText.Font,
                    new Size(ClientSize.Width - _notificationImage.Width, 0), TextFormatFlags.WordBreak).Height + 8);
                // A newer notification replaces the shown text and the earlier click action.
                _notificationAction = clickAction;
                _notification.Show();
            });
        }

        private void NotificationClick(object sender, EventArgs e)
        {
            // The bar is hidden before the action runs, so an action that shows a new notification
            // is not hidden by this click.
            _notification.Hide();
            if (_notificationAction != null)
                _notificationAction();
        }
    }
}
