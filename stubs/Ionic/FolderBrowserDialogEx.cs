// Stand-in for Ionic.Utils' FolderBrowserDialogEx, which no package registry serves: only what TeltaDex calls, built on Windows Forms' FolderBrowserDialog.
// FolderBrowserDialog has no edit box, so ShowEditBox and ShowFullPathInEditBox are accepted but have no effect. Like the real dialog it is
// a Component, so callers can dispose it.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Ionic.Utils
{
    public class FolderBrowserDialogEx : Component
    {
        public string Title { get; set; } = string.Empty;
        public bool ShowNewFolderButton { get; set; } = true;
        public bool ShowEditBox { get; set; }
        public bool ShowFullPathInEditBox { get; set; }
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;
        public string SelectedPath { get; set; } = string.Empty;

        public DialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = Title, ShowNewFolderButton = ShowNewFolderButton, RootFolder = RootFolder, SelectedPath = SelectedPath })
            {
                var result = dialog.ShowDialog();
                if (result == DialogResult.OK) SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
