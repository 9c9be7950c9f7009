/*
 * Event data for batch progress, with one constructor per event: an index alone, an index with
 * status and error, or a summary report.
 */
#region

using System;

#endregion

namespace TeltaDex
{
    public class ProcessItemEventArgs : EventArgs
    {
        public readonly int Index;
        public readonly ItemStatus Status;
        /// <summary>
        /// Only the report constructor sets this; the other two leave it null.
        /// </summary>
        public ActionReport Report;
        public readonly SellanexException Exception;

        public ProcessItemEventArgs(int index) { Index = index; }

        public ProcessItemEventArgs(int index, ItemStatus status, SellanexException exception)
        {
            Index = index;
            Status = status;
            Exception = exception;
        }

        public ProcessItemEventArgs(ActionReport report) { Report = report; }
    }
}
