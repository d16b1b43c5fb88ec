// Stand-in for the CAD host's DentalHelperLib.DragableFileList: the list of saved files the user can drag out of the program.
using DentalData;

namespace DentalHelperLib
{
    public class DragableFileList : System.Windows.Controls.UserControl, IDisposable
    {
        public List<FilenameWithDescription> Files { get; } = new List<FilenameWithDescription>();

        public bool FileListNotEmpty => Files.Count > 0;

        public void SetFileList(List<FilenameWithDescription> files)
        {
            Files.Clear();
            if (files != null)
                Files.AddRange(files);
        }

        // The files of the parts (parts without a file are left out).
        public void SetFileList(List<ToothPart> parts, bool showDescription)
        {
            Files.Clear();
            if (parts != null)
                Files.AddRange(parts.Where(p => !string.IsNullOrEmpty(p.FileName)).Select(p => new FilenameWithDescription(p.FileName, showDescription ? p.Name : null)));
        }

        public void Dispose() => Files.Clear();
    }
}
