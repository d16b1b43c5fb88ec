/*
 * Makes an element visible only when the bound value is an instance of the Type passed as the
 * converter parameter; conversion back is ignored.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalProcessors.Views.AbutmentMarkerMatching.Converters;

public class ImplementToVisibilityConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// A missing or non-Type parameter yields UnsetValue, so the binding uses its fallback
		// value.
		if (parameter is not Type type) return DependencyProperty.UnsetValue;
		if (value is null) return Visibility.Collapsed;

		return type.IsInstanceOfType(value) ? Visibility.Visible : Visibility.Collapsed;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
		Binding.DoNothing;
}
