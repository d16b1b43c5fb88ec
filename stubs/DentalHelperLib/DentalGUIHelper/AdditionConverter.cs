// Stand-in for the CAD host's DentalGUIHelper.AdditionConverter: adds the converter parameter to a number.
using System;
using System.Globalization;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class AdditionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value, culture) + System.Convert.ToDouble(parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value, culture) - System.Convert.ToDouble(parameter, culture);
        }
    }
}
