// Stand-in for the CAD host's DentalConfig.IUndoRedo, implemented by controls that take part in undo and redo.
namespace DentalConfig;

public interface IUndoRedo
{
    bool Undo();
    bool Redo();
}
