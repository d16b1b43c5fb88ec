/*
 * Turns a width and height from a multi-binding into a Thickness with negative left and top
 * margins, so the element's centre, not its corner, sits at its layout position.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MultiDiePlugin.Renlario_12
{
  public class CenterConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {      
      if (values[0] == DependencyProperty.UnsetValue
        || values[1] == DependencyProperty.UnsetValue)
      {
        return DependencyProperty.UnsetValue;
      }
      double width = (double)values[0];
      double height = (double)values[1];
      // For 86 by 40 this gives a margin of (-43, -20, 0, 0).
      return new Thickness(-width / 2, -height / 2, 0, 0);

    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
