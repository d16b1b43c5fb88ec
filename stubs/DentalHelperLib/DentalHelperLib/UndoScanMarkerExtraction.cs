// Stand-in for the CAD host's DentalHelperLib.UndoScanMarkerExtraction: restores scan data that an abutment marker extraction cut out.
using DentalData;

namespace DentalHelperLib
{
    public class UndoScanMarkerExtraction
    {
        public class UndoMarkerExtractionEventArgs : EventArgs
        {
        }

        public List<Tooth> Teeth { get; set; }

        public UndoRedoControlInformation UndoRedoInformation { get; set; }

        public AsyncAwaitHelper AwaitHelper { get; set; }

        public event EventHandler<UndoMarkerExtractionEventArgs> OnUndoMarkerExtraction;

        public event EventHandler<UndoMarkerExtractionEventArgs> OnRedoMarkerExtraction;

        // The host keeps the cut-out scan data of its extractions; nothing was extracted here, so nothing can be restored.
        public static bool CanUndoMarkerExtractions(List<Tooth> teeth) => false;
    }
}
