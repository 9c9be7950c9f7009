/*
 * Defines ribbon tab pages that turn the rows of the global grid into work items and hand them to
 * an actor. A page may start a BackgroundWorker in its constructor to load data and create its
 * objects off the UI thread. Initialize then waits for that worker, or creates the objects
 * directly, before building controls and installing handlers, and Load runs Initialize only once.
 * StartAction marks the main window busy, freezes the grid and calls Act; ActionPage builds one
 * item per grid row below the header and passes them, with the page option, to its actor.
 * CertificatePage adds the destination column and reloads its certificate subgroup after
 * initialisation and on every tab change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal abstract class SellanexRibbonPage : RibbonTabPage
    {
        public virtual bool AllowRedundancy
        {
            get { return false; }
        }
        
        /// <summary>
        /// The grid columns this page shows; the list starts with id, source and status, and
        /// subclass constructors may add more.
        /// </summary>
        protected readonly Collection<SellanexGridBase<string>.SellanexGridColumnInfo> VisibleColumns;
        protected bool ComponentsInitialized;
        protected readonly EventHandler DefaultHandler;

        protected virtual string DestinationSuffix
        {
            get { return string.Empty; }
        }

        public virtual FileFormat SourceFormat
        {
            get { return FileFormat.PdfFormat; }
        }

        public virtual FileFormat[] SourceFormats
        {
            get { return new[] { SourceFormat }; }
        }

        public virtual FileFormat DestinationFormat
        {
            get { return FileFormat.PdfFormat; }
        }

        /// <summary>
        /// By default a page can act whenever the grid holds at least one item row.
        /// </summary>
        public virtual bool ReadyToAct
        {
            get { return Global.Grid.HasItems; }
        }

        public virtual bool SelectionSensitive
        {
            get { return false; }
        }

        protected virtual string ActionTip
        {
            get { return string.Empty; }
        }

        public virtual string ActionName
        {
            get { return Resources.DefaultActionName; }
        }

        private BackgroundWorker _backgroundLoader;
        
        private void StartBackgroundLoader()
        {
            if (!NeedBackgroundLoading) return;
            _backgroundLoader = new BackgroundWorker();
            _backgroundLoader.DoWork += delegate
                                            {
                                                // The finally block sets the flag even if loading
                                                // throws, so Initialize stops waiting; the exception
                                                // stays with the worker.
                                                try
                                                {
                                                    DoBackgroundLoading();
                                                    NewUpObjects();
                                                }
                                                finally
                                                {
                                                    _backgroundLoadingFinished = true;
                                                }
                                            };
            _backgroundLoader.RunWorkerAsync();
        }

        protected abstract void Act();
        /// <summary>
        /// Written by the worker thread and polled by Initialize on the UI thread.
        /// </summary>
        private volatile bool _backgroundLoadingFinished;

        protected virtual bool NeedBackgroundLoading
        {
            get { return false; }
        }

        public SellanexRibbonPage()
        {
            // The worker starts first, from this base constructor, so overrides of
            // DoBackgroundLoading and NewUpObjects may run before the fields below and before
            // derived constructor bodies are set.
            StartBackgroundLoader();
            DefaultHandler = delegate { UpdatePage(); };
            VisibleColumns = new Collection<SellanexGridBase<string>.SellanexGridColumnInfo>
                                 { Global.Grid.Id, Global.Grid.Source, Global.Grid.Status };
        }

        protected virtual void DoBackgroundLoading()
        {
            // Runs on the worker thread, so only that thread's priority is lowered.
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
        }

        protected virtual void InstallEventHandlers() { }

        public virtual void Initialize()
        {
            // Waits on the UI thread until the worker finishes; the flag is volatile, so each pass
            // reads it anew.
            if (NeedBackgroundLoading)
                while (!_backgroundLoadingFinished) Thread.Sleep(1);
            else
                NewUpObjects();
            // Controls are built only after the objects exist, and the flag is set before handlers
            // go in.
            InitializeComponent();
            ComponentsInitialized = true;
            InstallEventHandlers();
        }

        protected virtual void NewUpObjects()
        {
            InitializeActor();
        }

        protected virtual void InitializeComponent() { }

        protected virtual void InitializeActor() { }

        public virtual void UpdatePage()
        {
            Global.MainWindow.UpdateActButton();
        }

        public virtual bool IsValidItem(string item)
        {
            if (string.IsNullOrEmpty(item) || !File.Exists(item)) return false;
            var file = new FileInfo(item);
            // The file must exist, have an extension, and pass the source format's IsOneOf check.
            return !string.IsNullOrEmpty(file.Extension) && SourceFormat.IsOneOf(item);
        }

        public bool IsColumnVisible(SellanexGridBase<string>.SellanexGridColumnInfo colHead)
        {
            return VisibleColumns.Contains(colHead);
        }

        public virtual string GetDestination(string item)
        {
            // Only the file name is kept; for an item at a path ending in "a.pdf" with suffix
            // "_x", the result is "a_x" followed by the destination format's extension.
            return Path.GetFileNameWithoutExtension(item) + DestinationSuffix + DestinationFormat.Extension;
        }

        public void StartAction()
        {
            // If the page is not ready, nothing changes and the window stays idle.
            if (!ReadyToAct) return;
            Global.MainWindow.Status = WorkStatus.Busy;
            Global.MainWindow.UpdateRibbon();
            Global.Grid.FreezeCells(true);
            Act();
        }

        public virtual void OnTabPageChanged()
        {

        }

        public static void InstallHandlersForActor(EventHandler<ProcessItemEventArgs> itemStartedHandler, EventHandler<ProcessItemEventArgs> itemFinishedHandler, EventHandler<ProcessItemEventArgs> allItemsFinishedHandler)
        {
            // These are static events on VirtualActor, shared by every page; each call adds the
            // handlers again.
            VirtualActor.ItemStarted += itemStartedHandler;
            VirtualActor.ItemFinished += itemFinishedHandler;
            VirtualActor.AllItemsFinished += allItemsFinishedHandler;
        }

        public virtual void Load()
        {
            // Initialize runs once per page, and later loads do nothing.
            if(!ComponentsInitialized) Initialize();
        }
    }

    abstract class ActionPage<TItemType,TOptionType> : SellanexRibbonPage
        where TItemType : ActionItem
    {
        protected Actor<TItemType,TOptionType> Actor;

        protected override void Act()
        {
            var grid = Global.Grid;
            // Row 0 is the header, so a grid with RowsCount 4 yields three items, from rows 1 to
            // 3, stored in array slots 0 to 2.
            var stop = grid.RowsCount;
            var actionItems = new TItemType[stop - 1];
            for (var i = 1; i < stop; i++)
            {
                actionItems[i - 1] = GetIthActionItem(grid, i);
            }
            // Without an actor, the items are built but not executed.
            if(Actor!=null)Actor.Execute(actionItems, PageOption);
        }

        protected virtual TOptionType PageOption
        {
            get { return default(TOptionType); }
        }

        protected abstract TItemType GetIthActionItem(SellanexGrid grid, int i);
    }

    abstract class CertificatePage<TOptionType> : ActionPage<DestinationItem,TOptionType>
    {
        public CertificatePage()
        {
            // Runs after the base constructor has created VisibleColumns, so the collection
            // already exists here.
            VisibleColumns.Add(Global.Grid.Destination);
        }

        protected override DestinationItem GetIthActionItem(SellanexGrid grid, int i)
        {
            // The destination cell holds a name that is joined to the main window's output folder.
            return new DestinationItem
            {
                Source = (string)grid.Source.GetValueAt(i),
                Destination =
                    Path.Combine(Global.MainWindow.OutputFolder,
                                 (string)grid.Destination.GetValueAt(i))
            };
        }

        protected override bool NeedBackgroundLoading
        {
            get { return false; }
        }

        /// <summary>
        /// Loading all controls and subgroups, created but not be added in tab page in manually before.
        /// </summary>
        protected abstract void LoadCertificateSubgroup();

        protected bool IsSignatureValid
        {
            get
            {
                return Global.Certificate.Enabled && Global.Certificate.IsValid;
            }
        }
        public override void Initialize()
        {
            base.Initialize();
            // The subgroup loads after base initialisation has built the page's components.
            LoadCertificateSubgroup();
        }

        public override void OnTabPageChanged()
        {
            base.OnTabPageChanged();
            LoadCertificateSubgroup();
            // The certificate drop-down is refreshed only when this page is the current page.
            if (Global.CurrentPage == this)
            {
                Global.Certificate.RefreshMenuItems();
            }
        }
    }
}
