// Stand-in for the CAD host's DentalHelperLib.DragDropInfo, one file dropped on the main window and the control to load it.
using System.IO;

namespace DentalHelperLib
{
    public class DragDropInfo
    {
        public FileInfo FileInfo { get; set; }

        public Type DropTarget { get; set; }

        // The part type the file is to be loaded as.
        public DentalData.ToothPartType LoadAsPartType { get; set; }
    }
}
