using System.Windows.Controls;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup
{
    /// <summary>
    /// Preview area of a library view popup's info panel.
    /// </summary>
    public class LibraryViewPopupPreviewControl : UserControl
    {
        /// <summary>
        /// Whether the previewed part comes from a library that is not signed (or fails its integrity check).
        /// </summary>
        public bool IsUnsignedLibrary { get; set; }
    }
}
