// Stand-in for the CAD host's DentalGUIHelper.DragDropInfo, one file dropped on the main window and the control to load it.
using System.IO;

namespace DentalGUIHelper
{
    public class DragDropInfo
    {
        public FileInfo FileInfo { get; set; }

        public Type DropTarget { get; set; }
    }
}
