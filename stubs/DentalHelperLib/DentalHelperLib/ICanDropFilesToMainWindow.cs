// Stand-in for the CAD host's DentalHelperLib.ICanDropFilesToMainWindow: a control that takes files dropped on the main window.
using System.IO;

namespace DentalHelperLib
{
    public interface ICanDropFilesToMainWindow
    {
        bool CanDropFiles(ref IList<FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection);

        void DropFilesAs(IList<DragDropInfo> dragDropInfos);
    }
}
