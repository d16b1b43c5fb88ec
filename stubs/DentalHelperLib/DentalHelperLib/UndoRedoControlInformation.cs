// Stand-in for the CAD host's DentalHelperLib.UndoRedoControlInformation, the undo/redo state a processor control shares.
namespace DentalHelperLib
{
    public class UndoRedoControlInformation
    {
    }
}
