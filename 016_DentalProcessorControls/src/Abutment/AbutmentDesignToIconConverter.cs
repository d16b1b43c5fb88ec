/*
 * Maps an AbutmentDesign bound value to a 48x48 icon from the configured icon table. Values that
 * are not designs give null. The legacy library entry, recognised by its translated display name,
 * always gets the fixed legacy icon.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DentalConfig;
using DentalData;

namespace DentalProcessorControls.Abutment
{
	public class AbutmentDesignToIconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			AbutmentDesign abutmentDesign = value as AbutmentDesign;
			if (abutmentDesign == null)
			{
				return null;
			}
			if (abutmentDesign.DisplayName == ConfigBase.Translation["AbutmentDesignVersion1LibraryEntry"])
			{
				return ConfigBase.Icon["AbutmentDesign.Legacy.Icon_48x48"];
			}

			// The icon is looked up by display name, and the custom icon is used when that lookup
			// yields null, e.g. for a user-saved design with no icon of its own.
			return ConfigBase.Icon["AbutmentDesign." + abutmentDesign.DisplayName + ".Icon_48x48"] ??
				   ConfigBase.Icon["AbutmentDesign.Custom.Icon_48x48"];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}
}
