// Stand-in for the CAD host's DentalProcessors.BrushSelectionUndoRedo, the undo/redo of a brush selection.
namespace DentalProcessors
{
    public class BrushSelectionUndoRedo
    {
        // The deform widths of the objects' brush; the host keeps them per vertex, no object here has any.
        public void StoreDeformWidthsParallel(List<DentalBaseDotNet.ViewerObject> objects) { }

        public void RestoreDeformWidthsParallel(List<DentalBaseDotNet.ViewerObject> objects) { }
    }
}
