/*
 * Describes one min-thickness handling option for a selection list: its translated text, optional
 * description, enum value and flags. The flags pick the warning brush and whether an icon is
 * shown, and ToString returns the translation for display.
 */
using DentalData;

namespace DentalProcessors.Models.Interface.MinThickness;
public class MinThicknessOptionModel
{
	public string Translation { get; init; }
	public string Description { get; init; }
	/// <summary>
	/// Null, empty or whitespace-only descriptions all count as absent.
	/// </summary>
	public bool DescriptionExists => !string.IsNullOrWhiteSpace(Description);
	public MinThicknessSpecialHandling Value { get; init; }
	/// <summary>
	/// Indicates that the option will potentially recalculate the crown completely or not conserve its volume, resulting in raggedness.
	/// </summary>
	public bool IsBelowMinimumOption { get; init; }

	public System.Windows.Media.SolidColorBrush IconBrush
	{
		get
		{
			// The color is looked up by config key on each get, giving a new brush per call.
			if (IsBelowMinimumOption)
			{
				return new(Config.ColorParams.GetColorWPFFromXamlOrConfig("MinThicknessSpecialHandling.BelowMinThicknessWarningColor"));
			}
			else
			{
				return new(Config.ColorParams.GetColorWPFFromXamlOrConfig("MinThicknessSpecialHandling.ChangeMinThicknessWarningColor"));
			}
		}
	}

	public System.Windows.Media.Imaging.BitmapSource? IconSource
	{
		get
		{
			// The icon depends only on OptionChangesMinThickness, while the brush depends only on
			// IsBelowMinimumOption.
			if (!OptionChangesMinThickness)
			{
				return null;
			}
			return DentalConfig.ConfigBase.Icon["MinthicknessSpecialHandlingComboboxWarning_16x16"];
		}
	}
	public bool OptionChangesMinThickness { get; init; }

	public bool Possible { get; set; }
	public override string ToString()
	{
		return Translation;
	}
}
