/*
 * Holds two WPF value converters used by the processor controls. NullableDoubleToStringConverter
 * turns a double into text in the binding's culture and back again, and maps empty or unparseable
 * text to null so that a bound nullable double can be cleared. The blank holder converter works
 * one way only. It looks up a blank holder identifier in a display-name map built from the nesting
 * material block list, which is built on first use and cached per instance. It returns the
 * translation of that display name, or of the identifier itself when no display name exists.
 */
using System.Windows.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Text;
using DentalProcessors;
using DentalHelperLib;
using DentalConfig;
using DentalData;
using DentalNesting;
using DentalBaseDotNet;

namespace DentalProcessorControls
{
	public class NullableDoubleToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null)
				if (value.GetType() == typeof(double))
				{
					double d = (double)value;
					// The general "G" format follows the binding's culture, so 2.5 shows as "2.5"
					// under en-US and as "2,5" under de-DE.
					return d.ToString("G", culture);
				}
				else if (typeof(Nullable<double>).IsAssignableFrom(value.GetType()))
				{
					Nullable<double> d = value as Nullable<double>;
					if (d.HasValue)
					{
						return d.Value.ToString("G", culture);
					}
				}
			// Null input and input of any other type both convert to null.
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null && value.GetType() == typeof(string))
			{
				var s = value as string;
				double d;
				// NumberStyles.Float allows a sign, a decimal point and an exponent but no group
				// separators. Under en-US, "1.5e2" gives 150, while "1,000" fails and null is
				// returned.
				if (!string.IsNullOrEmpty(s) && double.TryParse(s, System.Globalization.NumberStyles.Float, culture, out d))
				{
					return d;
				}
			}
			// Empty text, unparseable text and non-string input all go back as null, so
			// ConvertBack returns either a double or null.
			return null;
		}
	}


	public class MaterialBlockMultiPreformBlankHolderIdentifierToBlankHolderIdentifierForDisplayConverter : IValueConverter
	{
		private Dictionary<string, string> _AvailableBlankHolderIdentifiersForDisplay = null;

		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string s = (string)value;
			if (string.IsNullOrEmpty(s))
				return null;

			// The map is built once per converter instance, on the first non-empty value, and is
			// never refreshed. An empty map is cached as well, so this instance does not pick up
			// later changes to the material block list.
			if (_AvailableBlankHolderIdentifiersForDisplay == null)
				_AvailableBlankHolderIdentifiersForDisplay = GetAvailableBlankHolderIdentifiersForDisplay();

			// When the identifier is unknown or has an empty display name, the raw identifier is
			// translated instead.
			if ((_AvailableBlankHolderIdentifiersForDisplay != null) && _AvailableBlankHolderIdentifiersForDisplay.ContainsKey(s) && !string.IsNullOrEmpty(_AvailableBlankHolderIdentifiersForDisplay[s]))
				return ConfigBase.Translation[_AvailableBlankHolderIdentifiersForDisplay[s]];
			else
				return ConfigBase.Translation[s];
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Display text cannot be mapped back to an identifier, so the converter throws on any
			// update from target to source.
			throw new NotSupportedException();
		}

		private Dictionary<string, string> GetAvailableBlankHolderIdentifiersForDisplay()
		{
			var l = new Dictionary<string, string>();

			// Without nesting integration or a loaded block list, the map stays empty and every
			// identifier is translated as it is.
			if (ProstheticToothModelEditor.UseNestingIntegration && (Nesting.MaterialBlockTypeProvider != null) && (Nesting.MaterialBlockTypeProvider.MaterialBlockList != null))
			{
				foreach (MaterialBlockTypeDescriptor materialBlock in Nesting.MaterialBlockTypeProvider.MaterialBlockList)
				{
					foreach (MaterialBlockMultiPreform mbmPreform in materialBlock.MaterialBlockMultiPreforms)
					{
						string blankHolderIdentifier = mbmPreform.BlankHolderIdentifier;
						// The first preform that carries an identifier decides its display name,
						// and later preforms with the same identifier are skipped.
						if (string.IsNullOrEmpty(blankHolderIdentifier) || l.ContainsKey(blankHolderIdentifier))
							continue;

						string blankHolderIdentifierForDisplay = mbmPreform.BlankHolderIdentifierForDisplay;
						// A preform without a display name maps its identifier to itself.
						if (string.IsNullOrEmpty(blankHolderIdentifierForDisplay))
							blankHolderIdentifierForDisplay = blankHolderIdentifier;

						l[blankHolderIdentifier] = blankHolderIdentifierForDisplay;
					}
				}
    }

			return l;
		}
	}
}
