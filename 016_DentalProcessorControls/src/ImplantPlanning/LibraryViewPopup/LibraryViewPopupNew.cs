using DentalData;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup
{
    /// <summary>
    /// Base of the library view popups (implants, sleeves, prosthetics).
    /// </summary>
    public class LibraryViewPopupNew
    {
        /// <summary>
        /// The system line of a library entry's display information, or null while no entry is selected.
        /// </summary>
        public static string GetSystemFromImplantLibraryEntry(ImplantLibraryEntry entry)
        {
            if (entry == null)
                return null;
            return LibraryViewPopupInfoControlImplantconfigs.GetSystemFromImplantLibraryEntry(entry);
        }
    }
}
