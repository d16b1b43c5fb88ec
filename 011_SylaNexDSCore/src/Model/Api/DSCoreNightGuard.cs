/*
 * Night guard order item, a jaw-based restoration whose tooth numbers are every tooth of its
 * parsed jaw, taken from ToothHelper with JawRange.Full. The jaw is parsed as in
 * DSCoreImplantPlanning: case is ignored, and the fallback is Jaw.Unknown. ProductionOptions,
 * ContactType, SplintBorder and SplintSurface are noted with translated values.
 */
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Utils;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreNightGuard : IDSCoreTreatmentInfo
  {
    [DataMember(Name = "productionOptions")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.General.ProductionOptions",
                TranslateValue = true)]
    public string? ProductionOptions { get; set; }

    [DataMember(Name = "jaw")]
    public string? JawString { get; set; }

    public Jaw Jaw
    {
      get
      {
        return Enum.TryParse<Jaw>(JawString, true, out var jaw) ? jaw : Jaw.Unknown;
      }
    }

    /// <summary>
    /// HideIfValueIsNull is false, so a null contact type still produces a note whose value comes
    /// from the EVEN fallback key.
    /// </summary>
    [DataMember(Name = "contactType")]
    [AddToNotes(TranslateValue = true,
                HideIfValueIsNull = false,
                FallbackTranslationKeyForValueIfNull = "ScanImport06.Notes.NIGHT_GUARD.ContactType.Value.EVEN")]
    public string? ContactType { get; set; }

    [DataMember(Name = "splintBorder")]
    [AddToNotes(TranslateValue = true)]
    public string? SplintBorder { get; set; }

    [DataMember(Name = "splintSurface")]
    [AddToNotes(TranslateValue = true)]
    public string? SplintSurface { get; set; }

    public string GetServiceName()
    {
      return "NIGHT_GUARD";
    }

    public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
    {
      // NightGuard does not have subgroups, return empty list
      return Array.Empty<IDSCoreTreatmentInfo>();
    }

    public List<int> GetToothNumbers()
    {
      // The result depends only on the parsed Jaw, so JawString alone decides which teeth are
      // listed.
      return ToothHelper.GetToothNumbersForJaw(Jaw, JawRange.Full);
    }

    public bool IsJawBasedRestoration()
    {
      return true;
    }

    public Jaw GetAffectedJaw()
    {
      return Jaw;
    }
  }
}
