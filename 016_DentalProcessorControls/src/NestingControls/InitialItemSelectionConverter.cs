/*
 * Multi-binding converter that returns true when its two bound values are the same, and false for
 * a null array or any count other than two.
 */
using System;
using System.Windows.Data;

namespace DentalProcessorControls.NestingControls
{
    public class InitialItemSelectionConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return false;
            if (values.Length != 2)
                return false;

            // This is a reference comparison, so two separately boxed equal numbers count as
            // different.
            return values[0] == values[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
