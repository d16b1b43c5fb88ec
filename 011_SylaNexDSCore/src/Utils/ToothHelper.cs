using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using SylaNex.DSCore.Model.Api;
using solverenScanManager;

namespace SylaNex.DSCore.Utils;

/// <summary>
/// Tooth ids come from ToothServices as strings and are parsed with int.Parse, so a non-numeric id
/// throws FormatException.
/// </summary>
public class ToothHelper
{
    public static List<int> GetToothNumbers(Jaws jaw, bool excludeThirdMolars = false)
    {
	    var toothIds = ToothServices.GetTeethInJaw(jaw, excludeThirdMolars);
	    var toothNumbers = toothIds.Select(tn => int.Parse(tn)).ToList();
	    return toothNumbers;
    }

    /// <summary>
    /// Upper-jaw teeth come first, then lower-jaw teeth.
    /// </summary>
    public static List<int> GetToothNumbers(bool excludeThirdMolars = false)
    {
	    var toothIds = new List<string>();
	    toothIds.AddRange(ToothServices.GetTeethInJaw(Jaws.Upper, excludeThirdMolars));
	    toothIds.AddRange(ToothServices.GetTeethInJaw(Jaws.Lower, excludeThirdMolars));
	    var toothNumbers = toothIds.Select(tn => int.Parse(tn)).ToList();
	    return toothNumbers;
    }

    /// <summary>
    /// Gets all supported teeth from the FDI standard.
    /// </summary>
    /// <returns>A list of tooth numbers within the required range including the third molars.</returns>
    public static List<int> GetAllToothNumbers()
    {
	    return GetToothNumbersForJaw(SylaNex.DSCore.Model.Api.Jaw.Both, SylaNex.DSCore.Model.Api.JawRange.Full);
    }

    #region New API

    /// <summary>
    /// Lower-jaw teeth come first here, then upper-jaw teeth, which is the reverse of
    /// GetToothNumbers(bool). Third molars are always included, and callers filter them afterwards.
    /// </summary>
    private static List<string> MapTeethForJaw(SylaNex.DSCore.Model.Api.Jaw jaw)
    {
	    // default equals None, because None is the first member.
	    if (jaw == default || jaw == SylaNex.DSCore.Model.Api.Jaw.None)
	    {
		    return new List<string>();
	    }
        
	    var toothIds = new List<string>();
        
	    bool needUpper = false;
	    bool needLower = false;
        
	    switch (jaw)
	    {
		    case SylaNex.DSCore.Model.Api.Jaw.Upper:
			    needUpper = true;
			    break;
		    case SylaNex.DSCore.Model.Api.Jaw.Lower:
			    needLower = true;
			    break;
		    case SylaNex.DSCore.Model.Api.Jaw.Both:
			    needUpper = true;
			    needLower = true;
			    break;
	    }
        
	    if (needLower)
	    {
		    var lower = ToothServices.GetTeethInJaw(Jaws.Lower, false);
		    toothIds.AddRange(lower);
	    }
	    if (needUpper)
	    {
		    var upper = ToothServices.GetTeethInJaw(Jaws.Upper, false);
		    toothIds.AddRange(upper);
	    }
	    return toothIds;
    }

    /// <summary>
    /// Gets all tooth numbers of the specified jaw selection.
    /// </summary>
    /// <param name="jaw">The jaw selection.</param>
    /// <param name="jawRange">The jaw range, restricting the selection to canine to canine, premolar to premolar or returning the complete jaw.</param>
    /// <returns>a list of tooth numbers.</returns>
    public static List<int> GetToothNumbersForJaw(Jaw jaw, JawRange jawRange = SylaNex.DSCore.Model.Api.JawRange.Full)
    {
	    var teethAttributes = MapTeethForJaw(jaw)
		    .ToList();

	    // An empty list here means the jaw was None, so no range filter applies.
	    if (teethAttributes.Count == 0)
	    {
		    return new List<int>();
	    }

	    switch (jawRange)
	    {
		    case SylaNex.DSCore.Model.Api.JawRange.Canine_To_Canine:
		    {
			    // Filters on the last digit of each id. With two-digit FDI ids, 11, 12 and 13 stay
			    // and 14 is dropped.
			    teethAttributes = teethAttributes.Where(tn => tn.EndsWith('1') || tn.EndsWith('2') || tn.EndsWith('3')).ToList();
			    break;    
		    }
		    case SylaNex.DSCore.Model.Api.JawRange.Premolar_To_Premolar:
		    {
			    // Keeps ids ending in 1 to 5. For example, 15 stays and 16, 17 and 18 are dropped.
			    teethAttributes = teethAttributes.Where(tn => !tn.EndsWith('6') && !tn.EndsWith('7') && !tn.EndsWith('8')).ToList();
			    break;
		    }
		    case SylaNex.DSCore.Model.Api.JawRange.Full:
			    break;
		    case SylaNex.DSCore.Model.Api.JawRange.Unknown:
			    break;
	    }
	    
	    return teethAttributes.Select(tn => int.Parse(tn)).ToList();
    }

    /// <summary>
    /// Gets all tooth numbers of the specified jaw.
    /// </summary>
    /// <param name="jaw">The jaw selection.</param>
    /// <param name="toothRange">The specified tooth range.</param>
    /// <returns>a list of tooth numbers.</returns>
    public static List<int> GetToothNumbersForJaw(Jaw jaw, ToothRange toothRange)
    {
	    var teethAttributes = MapTeethForJaw(jaw)
		    .ToList();

	    if (teethAttributes.Count == 0)
	    {
		    return new List<int>();
	    }

	    switch (toothRange)
	    {
		    case SylaNex.DSCore.Model.Api.ToothRange.EXCLUDE_THIRD_MOLARS:
			    // In two-digit FDI ids, third molars end in 8 (18, 28, 38, 48) and second molars
			    // end in 7.
			    teethAttributes = teethAttributes.Where(tn => !tn.EndsWith('8')).ToList();
			    break;
		    case SylaNex.DSCore.Model.Api.ToothRange.EXCLUDE_SECOND_MOLARS:
			    teethAttributes = teethAttributes.Where(tn => !tn.EndsWith('8') && !tn.EndsWith('7')).ToList();
			    break;
		    case SylaNex.DSCore.Model.Api.ToothRange.FULL_ARCH:
		    case SylaNex.DSCore.Model.Api.ToothRange.Unknown:
			    break;
	    }
	    
	    return teethAttributes.Select(tn => int.Parse(tn)).ToList();
    }
    
    #endregion
    
    /// <summary>
    /// Converts a tooth number to its FDI tooth number.
    /// </summary>
    /// <param name="universalToothNumber">The universal tooth number.</param>
    public static int? ToothNumberToFdi(int universalToothNumber)
    {
        return I18nProvider.GetToothNumberFDI(universalToothNumber);
    }

    /// <summary>
    /// Returns if the tooth is a third molar or wisdom tooth.
    /// </summary>
    /// <param name="fdiToothNumber">This has to be an FDI tooth number (FDI15 tooth numbering scheme)</param>
    public static bool IsThirdMolar(int fdiToothNumber)
    {
        // Checks only the last decimal digit, so 18, 28, 38 and 48 return true.
        return fdiToothNumber.ToString().EndsWith('8');
    }

    /// <summary>
    /// Gets the closer to midline tooth number in a jaw.
    /// </summary>
    /// <param name="fdiToothNumber">This has to be an FDI tooth number (FDI15 tooth numbering scheme)</param>
    /// <returns>The next more mesial tooth in the same jaw.</returns>
    public static int GetNextMesialTooth(int fdiToothNumber)
    {
	    // The response is parsed with int.Parse, so a non-numeric response throws.
	    var response = ToothServices.GetMesialToothIdForTooth(fdiToothNumber.ToString());
	    return int.Parse(response);
    }
    
    /// <summary>
	/// Gets the antagonist tooth number for a tooth number.
	/// </summary>
	/// <param name="toothNumber">The Universal tooth number.</param>
	/// <returns>The antagonist tooth number.</returns>
	public static string GetAntagonistToothNumber(string toothNumber)
	{
		return ToothServices.GetAntagonistToothNumber(toothNumber);
	}

	/// <summary>
	/// Determines the jaw for a given tooth number.
	/// </summary>
	/// <param name="fdiToothNumber">This parameter has to be an FDI tooth number (FDI15 tooth numbering scheme).</param>
	/// <returns>The jaw of the tooth.</returns>

	public static Jaws GetJawForToothNumber(int fdiToothNumber)
	{
		return ToothServices.GetJawForTooth(fdiToothNumber.ToString());
	}
}
