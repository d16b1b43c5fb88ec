// Stand-in for the CAD host's DentalProcessors.BrushSelectionUndoRedo, the undo/redo of a brush selection.
namespace DentalProcessors
{
    public class BrushSelectionUndoRedo
    {
    }
}
