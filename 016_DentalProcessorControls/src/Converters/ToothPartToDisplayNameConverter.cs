using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using DentalData;

namespace DentalProcessorControls.Converters
{
    /// <summary>
    /// The name of a tooth part led by the numbers of its teeth (as shown to the user), e.g. "11, 12 Bridge".
    /// A part without teeth shows its name only.
    /// </summary>
    public class ToothPartToDisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not ToothPart part)
            {
                return null;
            }

            var numbers = string.Join(", ", part.Teeth.Where(t => t != null).Select(t => t.ToothNumberForDisplay));
            return numbers.Length == 0 ? part.Name : (numbers + " " + part.Name).TrimEnd();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
