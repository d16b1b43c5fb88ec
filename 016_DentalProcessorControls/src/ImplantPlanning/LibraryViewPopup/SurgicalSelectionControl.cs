/*
 * An ItemsControl carrying two settable integer column indices, one for sleeves and one for kits.
 */
using System.Windows.Controls;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup  
{
    public class SurgicalSelectionControl : ItemsControl
    {
        public int SleeveFirstColumn { get; set; }
        public int KitFirstColumn { get; set; }
    }
}
