/*
 * Result of a shade lookup: the shade name and whether the material needs one.
 */
namespace SylaNex.DSCore.FormatConversion
{
	public class ToothShadeMapping
	{
		public string ToothShade { get; set; } = string.Empty;

		public bool IsRequired { get; set; }
	}
}
