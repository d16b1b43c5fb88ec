/*
 * Converts a bound group of implant configs to a bool that tells whether every config in the group
 * has rotation lock selected.
 */
using System;
using System.Linq;
using DentalData;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup;

[System.Windows.Data.ValueConversion(typeof(IGrouping<string, ImplantConfig>), typeof(bool))]
public class ImplantSubtypeIsNoneWithoutRotationLockConverter : System.Windows.Data.IValueConverter
{
    public object Convert(
        object value,
        Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture
        )
    {
        // An empty group gives true, and a null value makes the lifted negation return null rather
        // than false.
        return !((IGrouping<string, ImplantConfig>)value)?.Any(x => !x.SelectedIsWithRotationLock);
    }

    public object ConvertBack(
        object value,
        Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture
        )
    {
        return null;
    }
}
