using System.Windows.Controls;
using DentalBaseDotNet;

namespace DentalProcessorControls.Utility
{
    /// <summary>
    /// The favourites of the implant library selection; while its combo box opens the hourglass shows.
    /// </summary>
    public class LibraryFavoritesControl : UserControl
    {
        // Set while the favourites combo box opens.
        private HourGlassHolder _openingComboboxHourglass;

        /// <summary>Ends the hourglass of an opening combo box (when the selection closes meanwhile).</summary>
        public void DisposeOpeningComboboxHourglass()
        {
            _openingComboboxHourglass?.Dispose();
            _openingComboboxHourglass = null;
        }
    }
}
