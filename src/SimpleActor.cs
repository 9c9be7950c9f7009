/*
 * Runs a fixed PDF pipeline for each work item of a batch actor. Work verifies the source, then
 * calls ReadPdf, PreProcess, Manipulate, ClosePdf, NullifyObjects and PostProcess in that order,
 * and subclasses override only the steps they need. SinglePdfManipulator adds a destination stream
 * and a stamper: its PreProcess opens both after the reader, and its ClosePdf closes stamper,
 * stream and reader together.
 */
#region

using System.IO;
using iTextSharp.text.exceptions;
using iTextSharp.text.pdf;

#endregion

namespace TeltaDex
{
    internal class SimpleActor<TItemType, TOptionType> : Actor<TItemType, TOptionType> where TItemType : ActionItem
    {
        protected PdfReader Reader;

        protected virtual void NullifyObjects()
        {
            Reader = null;
        }

        protected virtual void ReadPdf(string fileName)
        {
            Reader = new PdfReader(fileName);
        }

        protected void ReadPdf()
        {
            ReadPdf(WorkItem.Source);
        }

        protected virtual void PreProcess()
        {
        }

        protected virtual void Manipulate()
        {
        }

        protected virtual void PostProcess()
        {
        }

        protected virtual void ClosePdf()
        {
            SharpHelper.ClosePdf(Reader, null);
        }

        protected override void Work()
        {
            Helper.VerifyFile(WorkItem.Source);

            // Clearing first keeps objects left from the previous item out of this item's cleanup.
            NullifyObjects();

            try
            {
                ReadPdf();
                PreProcess();
                Manipulate();
                ClosePdf();
                NullifyObjects();
                PostProcess();
            }
            finally
            {
                // This runs on failure too, so a throwing step still closes what was opened; on
                // success it runs again after the fields were cleared.
                ClosePdf();
            }
        }
    }

    internal class SinglePdfManipulator<TOptionType> : SimpleActor<DestinationItem, TOptionType>
    {
        protected FileStream DestFileStream;
        protected PdfStamper Stamper;

        protected override void NullifyObjects()
        {
            base.NullifyObjects();
            DestFileStream = null;
            Stamper = null;
        }

        protected virtual void OpenStamper()
        {
            Stamper = new PdfStamper(Reader, DestFileStream);
        }

        protected override void PreProcess()
        {
            // The destination is passed by ref, so the stream opens at whatever path VerifyItem
            // leaves.
            Helper.VerifyItem(WorkItem.Source, ref WorkItem.Destination);
            DestFileStream = File.OpenWrite(WorkItem.Destination);
            OpenStamper();
        }

        protected override void ClosePdf()
        {
            SharpHelper.ClosePdf(Stamper, DestFileStream, Reader, null, true);
        }
    }
}
