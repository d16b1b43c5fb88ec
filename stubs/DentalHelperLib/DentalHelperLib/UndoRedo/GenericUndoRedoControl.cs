// Stand-in for the CAD host's DentalHelperLib.UndoRedo.GenericUndoRedoControl: undo and redo buttons over an undo/redo engine.
namespace DentalHelperLib.UndoRedo
{
    public class GenericUndoRedoControl : System.Windows.Controls.UserControl
    {
        public UndoRedoEngine UndoRedoEngine { get; set; }
    }
}
