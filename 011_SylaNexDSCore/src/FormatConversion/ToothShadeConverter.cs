/*
 * Translates shade guides and tooth shades from imported case data into the configured names, and
 * picks a shade that is valid for a given material. MapShade first asks the import mappings and,
 * if they return nothing, falls back to the regex reformatting below. MapShadeForMaterial builds
 * on MapShade and checks the result against the values of the material's Color parameter.
 */
using DentalConfig;
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.Import.Common;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SylaNex.DSCore.FormatConversion
{
	public class ToothShadeConverter : IToothShadeConverter
	{
		private readonly ITranslationProvider _translations;
		private readonly ImportMappings _mappings;
		private readonly Base.WorkParameters.DAO.IMaterialDAO _materialDAO;

		public ToothShadeConverter(ITranslationProvider translations, ImportMappings mappings, Base.WorkParameters.DAO.IMaterialDAO materialDAO)
		{
			_translations = translations;
			_mappings = mappings;
			_materialDAO = materialDAO;
		}

		public string MapShadeGuide(string shadeGuide)
		{
			if (string.IsNullOrWhiteSpace(shadeGuide))
			{
				return string.Empty;
			}

			var shadeGuideMapping = _mappings.GetToothShadeGuide(shadeGuide);
			if (shadeGuideMapping != null)
			{
				return shadeGuideMapping;
			}

			return string.Empty;
		}

		/// <summary>
		/// Throws UnknownMappingException for an unknown material. Otherwise it tries, in order:
		/// the mapped shade if the Color parameter offers it, then the undecided shade if offered,
		/// then the first offered value, then the undecided shade. A material without a Color
		/// parameter yields IsRequired false with an empty shade.
		/// </summary>
		public ToothShadeMapping MapShadeForMaterial(string materialName, string shade)
		{
			var mappedShade = MapShade(shade);
			var material = _materialDAO.GetItem(materialName);

			if (material == null)
			{
				var message = _translations.StringFormat("ScanImport06.CaseImport.RequestedToothShade", mappedShade ?? shade);
				throw new UnknownMappingException($"Shade guide '{shade}' is not known.", message);
			}

			var materialParameterColor = material.MaterialParameters.FirstOrDefault(mp => mp.ShortName == "Color");

			if (materialParameterColor == null)
			{
				return new ToothShadeMapping { IsRequired = false };
			}

			if (mappedShade != null && materialParameterColor.Values.Any(tmpv => tmpv.ShortName == mappedShade))
			{
				return new ToothShadeMapping { IsRequired = true, ToothShade = mappedShade };
			}

			if (materialParameterColor.Values.Any(tmpv => tmpv.ShortName == UndecidedToothShade))
			{
				// Fall back to the special shade if set and the requested shade cannot be applied to this material parameter
				return new ToothShadeMapping { IsRequired = true, ToothShade = UndecidedToothShade };
			}

			// Fall back to pick the first available shade and ignorning the requested shade 
			mappedShade = materialParameterColor.Values.FirstOrDefault()?.ShortName ?? UndecidedToothShade;

			return new ToothShadeMapping { IsRequired = true, ToothShade = mappedShade };
		}

		public string MapShade(string shade)
		{
			if (shade == null)
			{
				return null;
			}

			var toothShade = _mappings.GetToothShade(shade);
			if (toothShade == null)
			{
				toothShade = MapVita3DMasterShade(shade);
			}

			return toothShade;
		}

		private static string MapVita3DMasterShade(string shade)
		{
			if (string.IsNullOrWhiteSpace(shade))
			{
				return null;
			}

			Match m = _vita3DMasterDSCoreRepresentationRegex.Match(shade);
			if (m.Success && m.Groups.Count == 3)
			{
				// Swaps the two captured parts and upper-cases them, so "m3" becomes "3M" and "L2"
				// becomes "2L".
				return $"{m.Groups[2]}{m.Groups[1]}".ToUpperInvariant();
			}

			return null;
		}

		/// <summary>
		/// Accepts exactly one letter L, M or R, in either case, followed by one digit from 0 to 5.
		/// </summary>
		private static readonly Regex _vita3DMasterDSCoreRepresentationRegex = new Regex("^([LMR])([0-5])$", RegexOptions.IgnoreCase);

		public const string UndecidedToothShade = "---";
	}
}
