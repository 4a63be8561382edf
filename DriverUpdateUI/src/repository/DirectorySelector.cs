/*
 * Asks the user to pick a folder through the Windows folder dialog, starting from the current
 * folder when it still exists, and returns the chosen path or null on cancel.
 */
using System.IO;
using System.Windows.Forms;

namespace DriverUpdateUI.repository
{
    public class DirectorySelector : IDirectorySelector
    {
        public string GetDirectory(string CurrentSelectedDirectory)
        {
            var dialog = new FolderBrowserDialog();
            if (!string.IsNullOrWhiteSpace(CurrentSelectedDirectory) && Directory.Exists(CurrentSelectedDirectory))
            {
                dialog.SelectedPath = CurrentSelectedDirectory;
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                return dialog.SelectedPath;
            }

            return null;
        }
    }
}
