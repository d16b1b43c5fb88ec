// Stand-in for the CAD host's DentalBaseDotNet.UndoRedoActionEventHandler.
using DentalHelperLib;

namespace DentalBaseDotNet;

public delegate void UndoRedoActionEventHandler(UndoRedoControlInformation sender, bool undo_otherwise_redo);
