using System;
using System.Collections.Generic;
using System.Linq;
using SylaNex.Base.Utils;
using SylaNex.DataAccess.Model.Treatment;
using SylaNex.DataAccess.Model.Treatment.Parameters;
using SylaNex.DentalObjects.Utils;

namespace SylaNex.AIFeatures.Utilities;

internal static class ToothWorkExtensions
{
	/// <summary>
	/// Parameters are compared by integer value, so renumbering members changes which stored values
	/// are accepted.
	/// </summary>
	private enum CrownGenActivationMode
	{
		Disabled = -1,
		Default = 0,
		Manually = 1,
		AutomaticallyOnLoadOfProject = 2,
		InWizardUserMustClick = 3,
		InWizardAutomatically = 4,
	}

	/// <summary>
	/// Values 1 and 2 are absent from this enum, so for this parameter they count as not enabled.
	/// </summary>
	private enum VirtualExtractionInWizardMode
	{
		Disabled = -1,
		Default = 0,

		/// <summary>
		/// Extract the tooth and keep track of the reason. The preop is kept. There is no direct copy.
		/// </summary>
		ExtractKeepPreop = 3,

		/// <summary>
		/// Extract the tooth and keep track of the reason. The direct copy is kept.
		/// </summary>
		ExtractKeepDirectCopy = 4,

		/// <summary>
		/// Like extract. Mark it as skipped / reject it. The direct copy is kept.
		/// </summary>
		Skipped = 5,

		/// <summary>
		/// Remove the tooth without keeping track of the reason.
		/// </summary>
		Extracted = 6,

		/// <summary>
		/// Extract the tooth and keep track of the reason. If the tooth already has a preop, keep it, otherwise provide the direct copy.
		/// </summary>
		ExtractKeepPreopUnlessPreopExists = 7,
	}

	/// <summary>
	/// This enum matches the other mode but adds the copy values 1 and 2, which count as enabled.
	/// </summary>
	private enum VirtualExtractionOrCopyInWizardMode
	{
		Disabled = -1,
		Default = 0,

		/// <summary>
		/// Only mark the tooth as preop for the top set. No reason for extraction is set.
		/// </summary>
		CopyAsPreop = 1,

		/// <summary>
		/// Only mark the tooth as direct copy for the top set. No reason for extraction is set.
		/// </summary>
		CopyAsDirectCopy = 2,

		/// <summary>
		/// Extract the tooth and keep track of the reason. The preop is kept. There is no direct copy.
		/// </summary>
		ExtractKeepPreop = 3,

		/// <summary>
		/// Extract the tooth and keep track of the reason. The direct copy is kept.
		/// </summary>
		ExtractKeepDirectCopy = 4,

		/// <summary>
		/// Like extract. Mark it as skipped / reject it. The direct copy is kept.
		/// </summary>
		Skipped = 5,

		/// <summary>
		/// Remove the tooth without keeping track of the reason.
		/// </summary>
		Extracted = 6,

		/// <summary>
		/// Extract the tooth and keep track of the reason. If the tooth already has a preop, keep it, otherwise provide the direct copy.
		/// </summary>
		ExtractKeepPreopUnlessPreopExists = 7,
	}

	public delegate double ParameterResolver(string parameterName, double defaultValue = double.NaN);

	public static int FdiNumber(this ToothWork toothWork)
	{
		// ToothId must be numeric, so "11" gives 11. Any other text makes int.Parse throw
		// FormatException.
		return int.Parse(toothWork.ToothId);
	}

	public static string? ImplantType(this ToothWork toothWork)
	{
		return toothWork.GetTextualParameter("ImplantType")?.ValueString;
	}

	public static ParameterResolver GetParameterResolver(this ToothWork toothWork)
	{
		// Each name is resolved once per resolver and then cached, together with the fallback of
		// the first call. ("X", -1) followed by ("X", 5) returns the same value. The Dictionary is
		// unsynchronized, so call a resolver from one thread at a time.
		var resolved = new Dictionary<string, double>();
		return (name, fallback) =>
		{
			if (!resolved.TryGetValue(name, out var value))
			{
				value = toothWork.GetParameterValue(name, fallback);
				resolved.Add(name, value);
			}
			return value;
		};
	}

	public static Func<ToothWork, bool> GetMesialConnectorResolver(this IEnumerable<ToothWork> teeth)
	{
		// ToDictionary throws when the resolver is created if two teeth share an FDI number or a
		// tooth id is not numeric.
		var teethByFdi = teeth.ToDictionary(x => x.FdiNumber());
		return tooth =>
		{
			// This returns true only if both this tooth and its mesial neighbour in the set are
			// healthy. A missing neighbour or a non-numeric mesial id gives false.
			return tooth.IsHealthy()
				&& int.TryParse(ArchHelper.GetMesialToothIdForTooth(tooth.ToothId), out var mesialFdi)
				&& teethByFdi.TryGetValue(mesialFdi, out var otherTooth)
				&& otherTooth.IsHealthy();
		};
	}

	public static bool IsVirtualExtractionEnabled(this ToothWork toothWork)
	{
		var parameter = toothWork.GetParameterResolver();
		// One resolver is shared, so each parameter is read only once. Either parameter being
		// enabled is enough.
		return IsVirtualExtractionEnabled<VirtualExtractionInWizardMode>(parameter, "VirtualExtractionInWizardMode", (int)VirtualExtractionInWizardMode.Skipped)
		    || IsVirtualExtractionEnabled<VirtualExtractionOrCopyInWizardMode>(parameter, "VirtualExtractionOrCopyInWizardMode", (int)VirtualExtractionOrCopyInWizardMode.Skipped);
	}

	public static bool IsHealthy(this ToothWork toothWork)
	{
		// The comparison ignores case, and a null work type string gives false.
		return "HealthyTooth".Equals(toothWork.WorkTypeString, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Checks whether crown generation is active for the given tooth.
	/// </summary>
	/// <param name="toothWork">The tooth to check.</param>
	/// <returns>
	/// <c>true</c> if the crown generation is enabled for this tooth, <c>false</c> otherwise.
	/// </returns>
	public static bool IsCrownGenerationEnabled(this ToothWork toothWork)
	{
		// Check mode of CG activation
		try
		{
			// A missing parameter gives 0 (Default), which counts as enabled. Convert.ToInt32
			// rounds halves to even, so 2.5 becomes 2. The value -1 and undefined values such as 7
			// give false, and NaN or out-of-range values throw and give false.
			var genMode = Convert.ToInt32(toothWork.GetParameterValue("CrownGenActivationMode", 0));
			return Enum.IsDefined(typeof(CrownGenActivationMode), genMode) && genMode >= 0;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Gets the current value of the parameter, falling back to the work type's default value.
	/// </summary>
	private static double GetParameterValue(this ToothWork toothWork, string parameterName, double fallbackValue)
	{
		// Lookup order is the design value first, then the numeric work type default, then the
		// numeric-enum default, then the fallback. Work type names are matched ignoring case.
		var notDefinedInDesign = toothWork.GetNumericParameter(parameterName);
		if (notDefinedInDesign is not null)
		{
			return notDefinedInDesign.Value;
		}

		// Look for the parameter in the work type configuration.
		var notDefinedInDesignConfigYet = toothWork.WorkType.NumericWorkTypeParameters
			.FirstOrDefault(x => x.ShortName.Equals(parameterName, StringComparison.OrdinalIgnoreCase))?.Parameter;
		if (notDefinedInDesignConfigYet is null)
		{
			var notDefinedInDesignConfigYet2 = toothWork.WorkType.NumericEnumWorkTypeParameters
				.FirstOrDefault(x => x.ShortName.Equals(parameterName, StringComparison.OrdinalIgnoreCase))?.Parameter;
			if (notDefinedInDesignConfigYet2 is null)
			{
				return fallbackValue;
			}
			return notDefinedInDesignConfigYet2.DefaultValue;
		}

		return notDefinedInDesignConfigYet.DefaultValue;
	}

	/// <summary>
	/// Resolves the specified parameter and checks whether its integer value is a defined, enabled value of <typeparamref name="TMode"/> other than <paramref name="skipped"/>.
	/// </summary>
	private static bool IsVirtualExtractionEnabled<TMode>(ParameterResolver parameterResolver, string parameterName, int skipped)
	   where TMode : struct, Enum
	{
		try
		{
			// The fallback -1 maps a missing parameter to Disabled. Default (0) and Skipped also
			// give false, so 3 gives true and 5 gives false.
			var enumValueAsInt = Convert.ToInt32(parameterResolver(parameterName, -1));
			return Enum.IsDefined(typeof(TMode), enumValueAsInt)
			    && enumValueAsInt > 0
			    && enumValueAsInt != skipped;
		}
		catch
		{
			// Values that cannot convert to int, such as NaN, count as disabled.
			return false;
		}
	}
}
