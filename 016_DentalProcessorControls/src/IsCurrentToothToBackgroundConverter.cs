/*
 * Multi-binding converter that gives a tooth row its background: a configured highlight colour
 * when both bound values are teeth with the same ToothNumber, otherwise the application's
 * PrimaryHueMidBrush resource if it is a SolidColorBrush, else null. ConvertBack returns null, so
 * it is used one-way.
 */
using DentalData;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Linq;

namespace DentalProcessorControls
{
    public class IsCurrentToothToBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isSame = false;

            // Any count other than two, or a value that is not a Tooth, counts as a different
            // tooth.
            if (values.Count() == 2)
            {
                if (values[0] is Tooth && values[1] is Tooth && (values[0] as Tooth).ToothNumber == (values[1] as Tooth).ToothNumber)
                {
                    isSame = true;
                }
            }

            SolidColorBrush scb = null;
            if (isSame)
            {
                // A new brush is built from the named colour on every match.
                scb = new SolidColorBrush(ConfigBase.ColorParams.GetColorWPF("ImplantPositioningProcessorCurrentToothEntry"));
            }
            else if (Application.Current != null)
            {
                var primaryHueConversionTest = Application.Current.TryFindResource("PrimaryHueMidBrush");
                if (primaryHueConversionTest != null && primaryHueConversionTest is SolidColorBrush)
                {
                    scb = primaryHueConversionTest as SolidColorBrush;
                }
            }

            return scb;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
