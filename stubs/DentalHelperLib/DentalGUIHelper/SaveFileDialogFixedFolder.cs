// Stand-in for the CAD host's DentalGUIHelper.SaveFileDialogFixedFolder: a save-file dialog opened in a given folder.
namespace DentalGUIHelper
{
    public class SaveFileDialogFixedFolder
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public string Filter { get; set; }

        public bool AddExtension { get; set; }

        public bool OverwritePrompt { get; set; }

        public string FileName { get; set; }

        public bool? ShowDialog()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = Title,
                InitialDirectory = InitialDirectory,
                Filter = Filter,
                AddExtension = AddExtension,
                OverwritePrompt = OverwritePrompt,
                FileName = FileName,
            };
            bool? result = dialog.ShowDialog();
            FileName = dialog.FileName;
            return result;
        }
    }
}
