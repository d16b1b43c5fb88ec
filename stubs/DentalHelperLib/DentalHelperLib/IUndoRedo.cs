// Stand-in for the CAD host's DentalHelperLib.IUndoRedo, implemented by controls that take part in undo and redo.
namespace DentalHelperLib;

public interface IUndoRedo
{
    bool Undo();
    bool Redo();
}
