/*
 * Turns a ToothPartVisibilityView into the SolidColorBrush behind a group selector entry. A forced
 * single color from the main window's "GroupSelectorDefaultColor" resource wins outright.
 * Otherwise the part's own color is used, falling back to that resource and then to LawnGreen. The
 * color is then scaled and clamped in saturation from ApplicationSettings, and its contrast is
 * adjusted unless the converter parameter opts out. ConvertBack throws, so only one-way bindings
 * work.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DentalConfig.Utils;
using DentalHelperLib;
using DentalData.Config;

namespace DentalProcessorControls
{
	/// <summary> Convert a visibility view into a color. </summary>
	public class BackgroundConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}

			// This runs before the type check, so any non-null value gets the default brush. If
			// the resource is missing or not a Color, normal conversion continues.
			if (ApplicationSettings.ForceGroupSelectorSingleColor)
			{
				object existing = Application.Current.MainWindow.TryFindResource("GroupSelectorDefaultColor");
				if (existing is Color)
				{
					return new SolidColorBrush((Color) existing);
				}
			}

			// String equality against the parameter object, so only a string parameter "doLighten"
			// enables the mouse-over scaling. Any other value leaves the multiplier at 1.
			bool doLighten = parameter != null && "doLighten".Equals(parameter);
			float multiplier = doLighten ? ApplicationSettings.GroupSelectorMouseOverColorScaling : 1f;

			ToothPartVisibilityView tpv = value as ToothPartVisibilityView;
			if (tpv == null)
			{
				return null;
			}

			Color? color = tpv.BackgroundBrushColor;

			// No color on the part: the window resource is used if it is a Color, else LawnGreen,
			// so a color is set from here on.
			if (!color.HasValue)
			{
				object existing = Application.Current.MainWindow.TryFindResource("GroupSelectorDefaultColor");
				if (existing is Color)
				{
					color = (Color) existing;
				}
				else
				{
					color = Colors.LawnGreen;
				}
			}

			if (color.HasValue)
			{
				if (ApplicationSettings.GroupSelectorPartSaturationFactor.HasValue)
				{
					color = color.Value.AdjustSaturation(ApplicationSettings.GroupSelectorPartSaturationFactor.Value);
				}

				if (ApplicationSettings.GroupSelectorPartMinSaturation.HasValue ||
				    ApplicationSettings.GroupSelectorPartMaxSaturation.HasValue)
				{
					// A missing bound falls back to the full 0–1 range. With only a max of 0.6
					// configured, the clamp range is 0 to 0.6.
					float lowerLimit = ApplicationSettings.GroupSelectorPartMinSaturation.HasValue
						? ApplicationSettings.GroupSelectorPartMinSaturation.Value
						: 0f;
					float upperLimit = ApplicationSettings.GroupSelectorPartMaxSaturation.HasValue
						? ApplicationSettings.GroupSelectorPartMaxSaturation.Value
						: 1f;
					color = color.Value.ClampSaturation(lowerLimit, upperLimit);
				}
			}

			// contrast adjustment of FG and BG
			bool withoutAdjustingContrast = parameter != null && "withoutAdjustingContrast".Equals(parameter);
			// The binding has one parameter, so "withoutAdjustingContrast" and "doLighten" cannot
			// both apply. On this path the lightening multiplier is ignored.
			if (!withoutAdjustingContrast)
			{
				return
					new SolidColorBrush(
						color.Value.GroupSelectorAdjustContrast(multiplier,
							ApplicationSettings.GroupSelectorColorThreshold));
			}

			return new SolidColorBrush(color.Value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
