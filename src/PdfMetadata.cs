/*
 * Collects the six standard document-information entries in one dictionary and can turn that same
 * dictionary into an XMP packet, so a PDF's Info dictionary and its XMP stream can be filled with
 * identical values.
 */
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.xml.xmp;

namespace TeltaDex
{
    class PdfMetadata
    {
        private readonly System.util.NullValueDictionary<string, string> _info = new System.util.NullValueDictionary<string, string>();

        public string Author
        {
            // Returns null if the property was never set; the same holds for every getter here.
            get { return _info["Author"]; }
            set { _info.Add("Author", value); }
        }

        public string Title
        {
            get { return _info["Title"]; }
            set { _info.Add("Title", value); }
        }

        public string Subject
        {
            get { return _info["Subject"]; }
            set { _info.Add("Subject", value); }
        }

        public string Keywords
        {
            get { return _info["Keywords"]; }
            set { _info.Add("Keywords", value); }
        }

        public string Creator
        {
            get { return _info["Creator"]; }
            set { _info.Add("Creator", value); }
        }

        public string Producer
        {
            get { return _info["Producer"]; }
            set { _info.Add("Producer", value); }
        }

        /// <summary>
        /// Hands out the live dictionary, not a copy, so anything holding it sees later property
        /// sets.
        /// </summary>
        public System.util.NullValueDictionary<string, string> Data
        {
            get { return _info; }
        }

        public byte[] GetStreamedMetadata()
        {
            MemoryStream baos = new MemoryStream();
            // The writer is closed before ToArray so the finished XMP packet is in the buffer;
            // ToArray still works on a closed MemoryStream.
            XmpWriter writer = new XmpWriter(baos, _info);
            writer.Close();
            return baos.ToArray();
        }
    }
}
