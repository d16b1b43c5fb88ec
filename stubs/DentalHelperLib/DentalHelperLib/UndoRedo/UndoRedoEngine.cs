// Stand-in for the CAD host's DentalHelperLib.UndoRedo.UndoRedoEngine: the list of undo/redo steps a control records.
namespace DentalHelperLib.UndoRedo
{
    public class UndoRedoEngine
    {
        public List<IUndoRedoStep> Steps { get; } = new List<IUndoRedoStep>();

        public void Add(IUndoRedoStep step)
        {
            Steps.Add(step);
        }
    }
}
