// Stand-in for the CAD host's DentalGUIHelper.ICanDropFilesToMainWindow: a control that takes files dropped on the main window.
using System.IO;

namespace DentalGUIHelper
{
    public interface ICanDropFilesToMainWindow
    {
        bool CanDropFiles(ref IList<FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection);

        void DropFilesAs(IList<DragDropInfo> dragDropInfos);
    }
}
