/*
 * Wraps library entries as manufacturer items for the library view popup, each exposing a supplier
 * name and icon. The abstract base shares two static brushes built from the color config and
 * returns the manufacturer name from ToString, so a plain text display of an item shows that name.
 * The implant variant wraps an implant library entry and the sleeve variant any general library
 * data. Both read the name and icon from the wrapped entry on each access.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalConfig;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup
{
    public abstract class LibraryViewPopupManufacturerEntryItem
    {
        /// <summary>
        /// Static, so each color is looked up once for the type and shared by every item. A later
        /// change to the configured color is not picked up by these brushes.
        /// </summary>
        private static readonly Brush _backgroundColorBrush = new SolidColorBrush(ConfigBase.ColorParams.GetColorWPF("LibraryViewPopupBackground"));
        public Brush BackgroundBrush => _backgroundColorBrush;
        private static readonly Brush _selectedEntryBorderBrush = new SolidColorBrush(ConfigBase.ColorParams.GetColorWPF("LibraryViewPopupSelectedEntryBorder"));
        public Brush BorderBrush => _selectedEntryBorderBrush;

        public abstract BitmapSource SupplierImage { get; }
        public abstract string ManufacturerName { get; }

        public override string ToString()
        {
            return ManufacturerName;
        }
    }

    public class LibraryViewPopupManufacturerEntryItemImplant : LibraryViewPopupManufacturerEntryItem
    {
        private DentalData.ImplantLibraryEntry _entry;

        public override BitmapSource SupplierImage => _entry.SupplierIconSource;

        public override string ManufacturerName => _entry.Supplier;

        public LibraryViewPopupManufacturerEntryItemImplant(DentalData.ImplantLibraryEntry entry)
        {
            _entry = entry;
        }
    }

    public class LibraryViewPopupManufacturerEntryItemSleeve : LibraryViewPopupManufacturerEntryItem
    {
        private DentalData.ILibraryGeneralData _entry;

        public override BitmapSource SupplierImage => _entry.SupplierIconSource;

        public override string ManufacturerName => _entry.Supplier;

        public LibraryViewPopupManufacturerEntryItemSleeve(DentalData.ILibraryGeneralData entry)
        {
            _entry = entry;
        }
    }
}
