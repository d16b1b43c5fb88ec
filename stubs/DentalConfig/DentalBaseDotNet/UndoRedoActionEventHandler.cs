// Stand-in for the CAD host's DentalBaseDotNet.UndoRedoActionEventHandler.
namespace DentalBaseDotNet;

public delegate void UndoRedoActionEventHandler(UndoRedoControlInformation sender, bool undo_otherwise_redo);
