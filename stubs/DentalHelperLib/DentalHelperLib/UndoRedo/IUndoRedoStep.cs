// Stand-in for the CAD host's DentalHelperLib.UndoRedo.IUndoRedoStep: one step an undo/redo engine can undo and redo.
namespace DentalHelperLib.UndoRedo
{
    public interface IUndoRedoStep
    {
        void Undo();

        void Redo();
    }
}
