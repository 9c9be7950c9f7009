using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using PdfSharp.Drawing;

namespace TeltaDex
{
    /// <summary>
    /// Shared helpers for files and folders, XML, images, fonts, units and for opening files and
    /// addresses.
    /// </summary>
    static class Helper
    {
        public enum FileStatus
        {
            DoesNotExist,
            ExistsAndLocked,
            ExistsAndNotLocked
        }

        private static string ApplicationDataDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Global.AppName); }
        }

        public static string BuiltInImagesDir
        {
            get { return Path.Combine(Application.StartupPath, "BuiltInImages") + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// The folder is created on first use, so a copied image can be saved there at once.
        /// </summary>
        public static string RecentWatermarkImagesDir
        {
            get
            {
                var dir = Path.Combine(ApplicationDataDir, "RecentWatermarkImages");
                Directory.CreateDirectory(dir);
                return dir + Path.DirectorySeparatorChar;
            }
        }

        public static string MyDocuments
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
        }

        public static string TimeStamp
        {
            get { return DateTime.Now.ToString("yyyyMMddHHmmss"); }
        }

        public static string GenerateGuid()
        {
            return Guid.NewGuid().ToString();
        }

        public static void CollectGarbage()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public static XmlDocument CreateXmlDocument()
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
            return xmlDoc;
        }

        public static FileStatus CheckFileStatus(string fileName)
        {
            if (!File.Exists(fileName))
                return FileStatus.DoesNotExist;
            try
            {
                using (File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { }
                return FileStatus.ExistsAndNotLocked;
            }
            catch (IOException)
            {
                return FileStatus.ExistsAndLocked;
            }
        }

        /// <summary>
        /// A source must exist and be readable.
        /// </summary>
        public static void VerifyFile(string fileName)
        {
            if (CheckFileStatus(fileName) != FileStatus.ExistsAndNotLocked)
                throw new FileAccessFailed(fileName);
        }

        /// <summary>
        /// Checks the source, creates the destination's folder, and gives the destination a free name
        /// ("a (1).pdf", "a (2).pdf", ...) when a file of that name is already there.
        /// </summary>
        public static void VerifyItem(string source, ref string destination)
        {
            VerifyFile(source);
            var dir = Path.GetDirectoryName(Path.GetFullPath(destination));
            Directory.CreateDirectory(dir);
            var name = Path.GetFileNameWithoutExtension(destination);
            var ext = Path.GetExtension(destination);
            for (int i = 1; File.Exists(destination); i++)
                destination = Path.Combine(dir, name + " (" + i + ")" + ext);
        }

        public static IList<FileInfo> FindFilesInDirectory(string directory, FileFormat format)
        {
            var files = new List<FileInfo>();
            if (!Directory.Exists(directory))
                return files;
            foreach (var file in new DirectoryInfo(directory).GetFiles())
            {
                if (format.IsOneOf(file.FullName))
                    files.Add(file);
            }
            return files;
        }

        /// <summary>
        /// Reads the whole file first, so the image does not keep the file open.
        /// </summary>
        public static Image FromFile(string fileName)
        {
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName)));
        }

        public static string GetImageInfo(Image image)
        {
            return image.Width + " x " + image.Height;
        }

        /// <summary>
        /// The first of regular, bold, italic and bold italic that the family has.
        /// </summary>
        public static XFontStyleEx GetAvailableFontStyle(FontFamily family)
        {
            var styles = new[] { FontStyle.Regular, FontStyle.Bold, FontStyle.Italic, FontStyle.Bold | FontStyle.Italic };
            foreach (var style in styles)
            {
                if (family.IsStyleAvailable(style))
                    return (XFontStyleEx)style;
            }
            return XFontStyleEx.Regular;
        }

        public static float InchToPoints(float inches)
        {
            return inches * 72f;
        }

        public static double RadiansToDegrees(double radians)
        {
            return radians * 180 / Math.PI;
        }

        public static bool IsNumeric(string text)
        {
            int number;
            return int.TryParse(text, out number);
        }

        public static bool IsValidEmailAddress(string address)
        {
            return !string.IsNullOrEmpty(address) && Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static void EnableControl(this Control control, bool enable)
        {
            control.Enabled = enable;
        }

        public static void ShowError(SellanexException exception)
        {
            new ErrorMessageForm(exception.ToString()).Show(Global.MainWindow);
        }

        public static void OpenDirectory(string directory)
        {
            Open(directory);
        }

        public static void StartFile(string fileName)
        {
            Open(fileName);
        }

        public static void OpenUrl(string url)
        {
            Open(url);
        }

        /// <summary>
        /// Hands a folder, file or address to the system; when nothing can open it, the window shows
        /// why. Under Mono on Linux, Process.Start of a target never reaches xdg-open, so xdg-open is
        /// started with the target as its one argument.
        /// </summary>
        private static void Open(string target)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start(new ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false });
                else
                    Process.Start(target);
            }
            catch (Exception exception)
            {
                Global.MainWindow.ShowError(exception.Message + ": " + target);
            }
        }
    }
}
