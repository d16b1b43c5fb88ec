/*
 * A two-way binding converter between a double and its text form. Null or unusable input maps to
 * null in either direction, so a nullable double property can be left empty.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DentalProcessorControls
{
    public class NullableDoubleToStringConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value.GetType() == typeof(double))
                {
                    var doubleValue = (double)value;
                    // The "G" format uses the binding culture, so 1234.5 becomes "1234,5" under a
                    // German culture.
                    return doubleValue.ToString("G", culture);
                }
                else if (typeof(double?).IsAssignableFrom(value.GetType()))
                {
                    var doubleValue = value as double?;
                    if (doubleValue.HasValue)
                    {
                        return doubleValue.Value.ToString("G", culture);
                    }
                }
            }

            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value.GetType() == typeof(string))
            {
                var stringValue = value as string;
                if (!string.IsNullOrEmpty(stringValue))
                {
                    // NumberStyles.Float allows a sign, a decimal point and an exponent, but not
                    // group separators. Under a German culture, "1,5" yields 1.5, while "1.234,5"
                    // fails and returns null, as does empty text.
                    if (double.TryParse(stringValue, System.Globalization.NumberStyles.Float, culture, out double ret))
                    {
                        return ret;
                    }
                }
            }

            return null;
        }
    }
}
