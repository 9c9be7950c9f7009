/*
 * Shows a file-open dialog and passes the chosen paths to a callback. One shared dialog is built
 * once and reused, so each call sets the filter and multi-select mode again and requires that
 * existing files and paths be picked.
 */
using System.Windows.Forms;

namespace TeltaDex
{
    public class FilesSelectorWrapper : SelectorWrapper
    {
        private static readonly OpenFileDialog OpenFileDialog;

        static FilesSelectorWrapper()
        {
            OpenFileDialog = new OpenFileDialog
                                 {
                                     CheckFileExists = true,
                                     CheckPathExists = true
                                 };
        }

        /// <summary>
        /// ShowDialog is modal, so the callback runs before this method returns, and only when the
        /// user confirms. FileNames holds every chosen path, or a single path when multiSelect is
        /// false.
        /// </summary>
        public static void GetFiles(string filter, bool multiSelect, SelectedCallback callback)
        {
            OpenFileDialog.Multiselect = multiSelect;
            OpenFileDialog.Filter = filter;

            if (OpenFileDialog.ShowDialog() == DialogResult.OK)
                callback(OpenFileDialog.FileNames);
        }
    }
}
