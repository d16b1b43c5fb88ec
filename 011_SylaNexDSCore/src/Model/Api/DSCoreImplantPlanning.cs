/*
 * Implant planning order item that counts as a jaw-based restoration and has no subgroups. Its Jaw
 * is parsed from the serialized jaw string, and its tooth numbers are the FDI implant positions.
 * Only ProductionOptions carries AddToNotes; the other planning fields are plain data members.
 */
using SylaNex.DSCore.FormatConversion;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreImplantPlanning : IDSCoreTreatmentInfo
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
        // The parse ignores case. Null, empty or unmatched text gives Jaw.Unknown, and
        // Enum.TryParse also accepts numeric text.
        return Enum.TryParse<Jaw>(JawString, true, out var jaw) ? jaw : Jaw.Unknown;
      }
    }

    [DataMember(Name = "clinicalIndication")]
    public string? ClinicalIndication { get; set; }

    [DataMember(Name = "implantManufacturer")]
    public string? ImplantManufacturer { get; set; }

    [DataMember(Name = "implantProductLine")]
    public string? ImplantProductLine { get; set; }

    [DataMember(Name = "crownRetention")]
    public string? CrownRetention { get; set; }

    [DataMember(Name = "supportType")]
    public string? SupportType { get; set; }

    [DataMember(Name = "guideType")]
    public string? GuideType { get; set; }

    /// <summary>
    /// Positions stored without the Fdi suffix; the FDI counterparts follow below.
    /// </summary>
    [DataMember(Name = "implantPositions")]
    public List<int>? ImplantPositions { get; set; }

    [DataMember(Name = "restorationPositions")]
    public List<int>? RestorationPositions { get; set; }

    [DataMember(Name = "extractionPositions")]
    public List<int>? ExtractionPositions { get; set; }

    // FDI numbering system
    [DataMember(Name = "implantPositionsFdi")]
    public List<int>? ImplantPositionsFdi { get; set; }

    [DataMember(Name = "restorationPositionsFdi")]
    public List<int>? RestorationPositionsFdi { get; set; }

    [DataMember(Name = "extractionPositionsFdi")]
    public List<int>? ExtractionPositionsFdi { get; set; }

    public string GetServiceName()
    {
      return "";
    }

    public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
    {
      // ImplantPlanning does not have subgroups, return empty list
      return Array.Empty<IDSCoreTreatmentInfo>();
    }

    /// <summary>
    /// Restoration and extraction positions are not included; a null list gives a new empty list.
    /// </summary>
    public List<int> GetToothNumbers()
    {
      // Return FDI tooth numbers for implant positions
      return ImplantPositionsFdi ?? [];
    }

    /// <summary>
    /// Returns true unconditionally, which pairs with GetAffectedJaw returning the parsed jaw.
    /// </summary>
    public bool IsJawBasedRestoration()
    {
      return true;
    }

    /// <summary>
    /// Returns Jaw.Unknown whenever JawString is missing or does not parse.
    /// </summary>
    public Jaw GetAffectedJaw()
    {
      return Jaw;
    }

  }
}
