/*
 * Computes the width of one item in an evenly split row. The control's Width minus its left and
 * right padding is divided by the column count given as the converter parameter, and then the left
 * and right margin from the second value are subtracted. For example, with Width 1000, padding 10
 * and 10, parameter "3" and margin 5 and 5, the result is 980 / 3 − 10 ≈ 316.67. If there are
 * fewer than two values, a value is unset, or the first value is not a UserControl, the result is
 * 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using DentalConfig;
using DentalData;
using DentalProcessors.Models.Interface;
using DentalGUIHelper;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    internal class RelativeWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length >= 2 && values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
            {
                var control = values[0] as UserControl;

                if (control != null)
                {
                    var _width = control.Width - control.Padding.Left - control.Padding.Right;
                    // The parameter must parse as an int, and the second value must be a
                    // Thickness, or the cast throws.
                    return _width / int.Parse(parameter.ToString()) - ((Thickness)values[1]).Left - ((Thickness)values[1]).Right;
                }
            }

            return 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
