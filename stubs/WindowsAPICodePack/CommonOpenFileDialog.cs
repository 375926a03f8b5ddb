// Stand-in for the Windows API Code Pack's CommonOpenFileDialog: the folder picker is WPF's
// OpenFolderDialog, the file picker its OpenFileDialog.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public string InitialDirectory { get; set; }
        public bool IsFolderPicker { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            CommonItemDialog dialog = IsFolderPicker ? new OpenFolderDialog() : new OpenFileDialog();
            dialog.InitialDirectory = InitialDirectory;
            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog is OpenFolderDialog folder ? folder.FolderName : ((OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
