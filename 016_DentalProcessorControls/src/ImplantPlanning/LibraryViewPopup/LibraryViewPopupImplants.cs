using DentalData;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup
{
    /// <summary>
    /// The library view popup of the implants: the implant type and subtype the user chose in it.
    /// </summary>
    public class LibraryViewPopupImplants : LibraryViewPopupNew
    {
        public bool IsOpen { get; set; }

        public ImplantTypeConfig SelectedType { get; set; }

        public ImplantSubtypeConfig SelectedSubtype { get; set; }

        /// <summary>A type and a subtype are chosen.</summary>
        public bool HasTypeSubtypeSelection => SelectedType != null && SelectedSubtype != null;
    }
}
