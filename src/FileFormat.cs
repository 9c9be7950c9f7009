/*
 * Describes a file type as a display description plus a semicolon-separated wildcard filter, with
 * predefined instances for PDF, image, text and zip files. The filter drives everything:
 * SimpleFilterString and MergeFilterString build file-dialog filter strings, IsOneOf tests a
 * path's extension against it, Wildcards yields search patterns, and equality compares filters
 * alone. The parameterless constructor gives an empty format that matches no file.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using TeltaDex.Properties;

namespace TeltaDex {
    public class FileFormat {
        public static readonly FileFormat PdfFormat = new FileFormat(Resources.FileFormat_PDF, "*.pdf");

        public static readonly FileFormat Images =
            new FileFormat(Resources.FileFormat_Images,
                "*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.ico;*.icon;*.wmf;*.emf;*.exif;*.tif;*.tiff");

        public static readonly FileFormat PngImages = new FileFormat(Resources.FileFormat_PNG, "*.png");

        public static readonly FileFormat TiffImage = new FileFormat(Resources.FileFormat_TIFF, "*.tif;*.tiff");
        public static readonly FileFormat JpegImages = new FileFormat(Resources.JpegFormat, "*.jpg;*.jpeg");
        public static readonly FileFormat BmpImages = new FileFormat(Resources.BitmapFormat, "*.bmp");
        public static readonly FileFormat GifImages = new FileFormat(Resources.GifFormat, "*.gif");
        public static readonly FileFormat IconImages = new FileFormat(Resources.IcoFormat, "*.ico;*.icon");
        public static readonly FileFormat WmfImages = new FileFormat(Resources.WmfFormat, "*.wmf");
        public static readonly FileFormat EmfImages = new FileFormat(Resources.EmfFormat, "*.emf");
        public static readonly FileFormat ExifImages = new FileFormat(Resources.ExifFormat, "*.exif");

        public static readonly FileFormat PlainText = new FileFormat(Resources.FileFormat_PlainText,
            "*.txt;*.log;*.c;*.h;*.hpp;*.cpp;*.cxx;*.cs;*.java;*.vb;*.asp;*.aspx;*.html;*.htm;*.js;*.css;*.rb;*.py");

        public static readonly FileFormat ZipFiles = new FileFormat(Resources.FileFormat_ZipFiles, "*.zip");
        /// <summary>
        /// Private because it serves only as the match-everything sentinel that IsOneOf compares
        /// against.
        /// </summary>
        private static readonly FileFormat AllFiles = new FileFormat(Resources.FileFormat_AllFiles, "*.*");

        private readonly string _description;
        private readonly string _filter;
        public FileFormat() {
            _description = string.Empty;
            _filter = string.Empty;
        }

        private FileFormat(string description, string filter) {
            // Some descriptions in the resources carry their own "|pattern"; the filter given here is the one matched.
            _description = description.Split('|')[0];
            _filter = filter;
        }

        /// <summary>
        /// Gives one description|pattern pair in the form a file dialog Filter expects, e.g. the
        /// PDF entry ends in "|*.pdf".
        /// </summary>
        public string SimpleFilterString {
            get { return _description + "|" + _filter; }
        }

        /// <summary>
        /// Turns each pattern into a lowercase extension by trimming it and dropping its first
        /// character: "*.TIF" becomes ".tif", and "*.*" becomes ".*". Blank entries are left
        /// untouched.
        /// </summary>
        private string[] Extensions {
            get {
                string[] extensions = _filter.Split(';');
                for (int i = 0; i < extensions.Length; ++i) {
                    string ext = extensions[i].Trim();
                    if (!string.IsNullOrEmpty(ext)) {
                        extensions[i] = ext.Substring(1).ToLower();
                    }
                }
                return extensions;
            }
        }

        /// <summary>
        /// First extension of the filter, e.g. ".jpg" for JpegImages; an empty filter yields the
        /// single empty element of its split.
        /// </summary>
        public string Extension {
            get {
                string[] s = Extensions;
                return s.Length > 0 ? s[0] : String.Empty;
            }
        }

        /// <summary>
        /// Directories never match. The all-files filter matches any other path, an empty filter
        /// matches nothing, and otherwise the lowercased extension must equal one of Extensions, so
        /// "scan.TIFF" matches TiffImage through ".tiff".
        /// </summary>
        public bool IsOneOf(string fileName) {
            if (Directory.Exists(fileName)) {
                return false;
            }
            if (_filter == AllFiles._filter) {
                return true;
            }

            if (string.IsNullOrEmpty(_filter))
                return false;

            string fileExt = Path.GetExtension(fileName).ToLower();

            return Array.IndexOf(Extensions, fileExt) != -1;
        }

        public Collection<string> Wildcards {
            get {
                var results = new Collection<string>();
                string[] patterns = _filter.Split(';');
                foreach (string pattern in patterns) {
                    results.Add(pattern);
                }
                // Drops each pattern that starts with an earlier kept pattern; k is the original
                // index i shifted down by the number already removed. Example: "*.ico;*.icon"
                // yields only "*.ico", while "*.jpg;*.jpeg" keeps both because "*.jpeg" does not
                // start with "*.jpg".
                int removed = 0;
                for (int i = 0, j = results.Count; i < j; ++i) {
                    for (int k = i - removed, p = 0; p < k; ++p) {
                        if (results[k].StartsWith(results[p])) {
                            results.RemoveAt(k);
                            removed++;
                            break;
                        }
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Two formats are equal when their filters match ignoring case; descriptions play no part.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is FileFormat) {
                var fmt = (FileFormat) obj;
                return string.Compare(_filter, fmt._filter, true) == 0;
            }
            return false;
        }

        public override int GetHashCode() {
            return _filter.GetHashCode();
        }

        /// <summary>
        /// Prefixes each format's pair with a bar and then strips the first bar, so [PdfFormat,
        /// PngImages] gives "&lt;pdf text&gt;|*.pdf|&lt;png text&gt;|*.png"; an empty array gives
        /// an empty string.
        /// </summary>
        public static string MergeFilterString(FileFormat[] fmts) {
            string filter = string.Empty;
            foreach (var fmt in fmts) {
                filter += "|" + fmt.SimpleFilterString;
            }
            if (filter.StartsWith("|")) {
                filter = filter.Substring(1);
            }
            return filter;
        }
    }
}
