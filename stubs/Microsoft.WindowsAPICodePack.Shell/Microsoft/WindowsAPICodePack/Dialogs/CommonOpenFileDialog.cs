// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog: shows the Windows Forms folder or file dialog.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog
    {
        public bool EnsureReadOnly { get; set; }

        public bool IsFolderPicker { get; set; }

        public bool AllowNonFileSystemItems { get; set; }

        public bool Multiselect { get; set; }

        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using var folderDialog = new FolderBrowserDialog { Description = Title, UseDescriptionForTitle = true, InitialDirectory = InitialDirectory ?? "" };
                return Result(folderDialog.ShowDialog(), folderDialog.SelectedPath);
            }
            using var fileDialog = new OpenFileDialog { Title = Title, InitialDirectory = InitialDirectory ?? "", Multiselect = Multiselect, ReadOnlyChecked = EnsureReadOnly };
            return Result(fileDialog.ShowDialog(), fileDialog.FileName);
        }

        private CommonFileDialogResult Result(DialogResult result, string fileName)
        {
            if (result != DialogResult.OK)
                return CommonFileDialogResult.Cancel;
            FileName = fileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
