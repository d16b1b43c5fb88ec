// Stand-in for the CAD host's DentalBaseDotNet.UndoRedoControlInformation: the parts one undo/redo step covers.
namespace DentalBaseDotNet;

public class UndoRedoControlInformation : IUndoRedoControlInformationDotNet
{
    public List<ViewerObject> Parts { get; } = new();

    public event UndoRedoActionEventHandler OnUndoRedoActionStart;
    public event UndoRedoActionEventHandler OnUndoRedoActionEnd;

    public void AddPart(ViewerObject part) => Parts.Add(part);
    public void RemovePart(ViewerObject part) => Parts.Remove(part);

    /// <summary>Runs an undo (or redo) step, raising the start and end events around it.</summary>
    public void RunUndoRedo(bool undo, Action step)
    {
        OnUndoRedoActionStart?.Invoke(this, undo);
        step?.Invoke();
        OnUndoRedoActionEnd?.Invoke(this, undo);
    }
}
