// Stand-in for the CAD host's DentalConfig.Utility.SaveFileDialog: the system save dialog, answering true for OK.
namespace DentalConfig.Utility
{
    public class SaveFileDialog
    {
        private readonly Microsoft.Win32.SaveFileDialog _dialog = new Microsoft.Win32.SaveFileDialog();

        public string Title { get => _dialog.Title; set => _dialog.Title = value; }

        public string FileName { get => _dialog.FileName; set => _dialog.FileName = value; }

        public string DefaultExt { get => _dialog.DefaultExt; set => _dialog.DefaultExt = value; }

        public string Filter { get => _dialog.Filter; set => _dialog.Filter = value; }

        public bool AddExtension { get => _dialog.AddExtension; set => _dialog.AddExtension = value; }

        public bool OverwritePrompt { get => _dialog.OverwritePrompt; set => _dialog.OverwritePrompt = value; }

        public bool RestoreDirectory { get => _dialog.RestoreDirectory; set => _dialog.RestoreDirectory = value; }

        public string InitialDirectory { get => _dialog.InitialDirectory; set => _dialog.InitialDirectory = value; }

        public bool ShowDialog()
        {
            return _dialog.ShowDialog() == true;
        }
    }
}
