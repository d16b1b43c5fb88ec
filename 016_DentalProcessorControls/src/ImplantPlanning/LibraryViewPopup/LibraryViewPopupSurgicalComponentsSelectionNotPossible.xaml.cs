using System.Windows.Controls;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup
{
    /// <summary>
    /// Zero-state error panel shown inside the LibraryViewPopup when no surgical guide libraries/kits can be displayed.
    /// </summary>
    public partial class LibraryViewPopupSurgicalComponentsSelectionNotPossible : UserControl
    {
        public LibraryViewPopupSurgicalComponentsSelectionNotPossible ()
        {
            // Both text blocks declare no text in XAML, so the panel starts out empty.
            InitializeComponent();
        }
    }
}
