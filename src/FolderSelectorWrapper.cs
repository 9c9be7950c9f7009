/*
 * Shows a folder browser rooted at the Desktop and passes the chosen folder to the callback as a
 * one-element array. The dialog is created per call and disposed when the method exits.
 */
using System;
using System.Windows.Forms;
using Ionic.Utils;
using TeltaDex.Properties;

namespace TeltaDex
{
    public class FolderSelectorWrapper : SelectorWrapper
    {
        public static void GetFolder(SelectedCallback callback)
        {
            // The callback is also stored in the shared base-class field, although the result
            // below is delivered through the callback itself.
            selectedCallback = callback;

            using var dlg = new FolderBrowserDialogEx
                          {
                              Title = Resources.BrowserFolderDialogTitle,
                              ShowNewFolderButton = true,
                              ShowEditBox = true,
                              ShowFullPathInEditBox = false,
                              RootFolder = Environment.SpecialFolder.Desktop
                          };

            var dr = dlg.ShowDialog();

            // A cancelled dialog calls nothing, so the caller gets no notification.
            if (dr == DialogResult.OK)
                callback(new[] {dlg.SelectedPath});
        }
    }
}
