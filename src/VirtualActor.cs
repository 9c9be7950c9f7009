/*
 * Runs a batch of work items on a background thread and reports progress through static events.
 * Execute stores the options and starts a BackgroundWorker whose DoWork calls Prepare once, then
 * for each item sets WorkItem and calls Work, counting done and failed items, then calls OnFinish.
 * Listeners get ItemStarted and ItemFinished per item and AllItemsFinished once at the end, or
 * only AllItemsFinished, with every item undone, if Prepare throws.
 */
#region

using System;
using System.ComponentModel;
using System.Threading;

#endregion

namespace TeltaDex
{
    public abstract class VirtualActor
    {
        #region Static progress report

        /// <summary>
        /// These events are static, so every subscriber hears every actor's progress; they are
        /// raised on the worker thread.
        /// </summary>
        public static event EventHandler<ProcessItemEventArgs> ItemStarted;
        public static event EventHandler<ProcessItemEventArgs> ItemFinished;
        public static event EventHandler<ProcessItemEventArgs> AllItemsFinished;

        #endregion

        /// <summary>
        /// Each read creates a new worker; Execute reads it once and keeps that instance.
        /// </summary>
        protected BackgroundWorker Worker { get { return new BackgroundWorker(); } }

        /// <summary>
        /// Reports a batch that never started: with 5 items, Done 0, Error 0, Undone 5.
        /// </summary>
        protected void NotPrepared(int itemCount)
        {
            if (AllItemsFinished == null)
                return;
            var report = new ActionReport();
            report.ErrorItemsCount = 0;
            report.DoneItemsCount = 0;
            report.UndoneItemsCount = itemCount;
            AllItemsFinished(this, new ProcessItemEventArgs(report));
        }

        protected void StartItem(int curItemIndex)
        {
            if (ItemStarted != null)
                ItemStarted(this, new ProcessItemEventArgs(curItemIndex));
        }

        protected void FinishItem(int curItemIndex, ItemStatus curItemStatus, SellanexException exception)
        {
            if (ItemFinished != null)
                ItemFinished(this, new ProcessItemEventArgs(curItemIndex, curItemStatus, exception));
        }

        protected void FinishAllItems(ActionReport report)
        {
            if (AllItemsFinished != null)
                AllItemsFinished(this, new ProcessItemEventArgs(report));
        }

        protected virtual void Work()
        {
            
        }

        protected virtual void Prepare()
        {
            
        }

        /// <summary>
        /// Runs after the item loop, including after cancellation; DoWork shows any exception from
        /// here and still raises AllItemsFinished.
        /// </summary>
        protected virtual void OnFinish()
        {
            Helper.OpenDirectory(Global.MainWindow.OutputFolder);
        }
    }

    public abstract class Actor<TItemType, TOptionType>
        : VirtualActor where TItemType : ActionItem
    {
        protected TOptionType PageOption;
        protected TItemType WorkItem;

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            
            // The argument must be an array of TItemType; anything else makes the cast give null,
            // and reading Length then throws before Prepare.
            var items = e.Argument as TItemType[];

            var itemCount = items.Length;
            
            try
            {
                Prepare();
            }
            catch (SellanexException sellanexException)
            {
                Global.MainWindow.ShowError(sellanexException);
                NotPrepared(itemCount);
                return;
            }
            catch (Exception exception)
            {
                Global.MainWindow.ShowError(new SellanexException(exception.Message));
                NotPrepared(itemCount);
                return;
            }

            var report = new ActionReport
            {
                UndoneItemsCount = items.Length,
                DoneItemsCount = 0,
                ErrorItemsCount = 0
            };

            // Indices given to listeners are one-based: the first item is 1.
            int curItemIndex = 1;

            foreach (var item in items)
            {
                // Cancellation is checked only between items; an item already in Work runs to the
                // end, and skipped items stay counted as undone.
                if (MainForm.ActionCancelled)
                    break;

                StartItem(curItemIndex);

                ItemStatus curItemStatus;
                SellanexException exception = null;

                // Any exception from Work marks the item as an error and the loop goes on; plain
                // exceptions are wrapped keeping only their message.
                try
                {
                    WorkItem = item;
                    Work();
                    report.DoneItemsCount++;
                    curItemStatus = ItemStatus.Done;
                }
                catch (SellanexException sellanexException)
                {
                    report.ErrorItemsCount++;
                    curItemStatus = ItemStatus.Error;
                    exception = sellanexException;
                }
                catch (Exception ex)
                {
                    report.ErrorItemsCount++;
                    curItemStatus = ItemStatus.Error;
                    exception = new SellanexException(ex.Message);
                }

                // Example: 3 items with the second failing end as Done 2, Error 1, Undone 0.
                report.UndoneItemsCount -= 1;
                FinishItem(curItemIndex, curItemStatus, exception);

                curItemIndex++;
            }

            try
            {
                OnFinish();
            }
            catch (Exception exception)
            {
                Global.MainWindow.ShowError(new SellanexException(exception.Message));
            }
            finally
            {
                // In finally, so listeners get the report even if OnFinish or the error display
                // throws.
                FinishAllItems(report);
            }
        }

        /// <summary>
        /// Returns at once; items are processed on the worker's thread, and PageOption is stored
        /// before the worker starts so DoWork sees it.
        /// </summary>
        public void Execute(TItemType[] items, TOptionType option)
        {
            PageOption = option;

            BackgroundWorker worker = Worker;
                
            worker.DoWork += DoWork;

            worker.RunWorkerAsync(items);
        }
    }
}
