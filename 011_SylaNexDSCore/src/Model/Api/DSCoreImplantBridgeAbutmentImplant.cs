/*
 * One abutment implant at a single FDI tooth position inside an abutment indication. AddToNotes
 * attaches its implant manufacturer, line, display name and scan body to each tooth individually,
 * and only the scan body value is translated. GetToothNumbers returns its one position, and
 * GetPossibleMappingNames lists a specific mapping name before the general service name.
 */
using SylaNex.DSCore.FormatConversion;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreImplantBridgeAbutmentImplant : IDSCoreTreatmentInfo
  {
    [DataMember(Name = "implantManufacturer")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.RESTORATION.ImplantManufacturer", NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ImplantManufacturer { get; set; }

    [DataMember(Name = "implantLine")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.RESTORATION.ImplantLine", NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ImplantLine { get; set; }

    [DataMember(Name = "implantDisplayName")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.RESTORATION.ImplantDisplayName", NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ImplantDisplayName { get; set; }

    [DataMember(Name = "scanBody")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.RESTORATION.ScanBody", TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ScanBody { get; set; }

    /// <summary>
    /// This is a non-nullable int, so when the value is absent from the payload it stays 0 and
    /// GetToothNumbers returns [0].
    /// </summary>
    [DataMember(Name = "toothPositionFdi")]
    public int ToothPositionFdi { get; set; }

    public string GetServiceName()
    {
      return DSCoreImplantBridge.ServiceName;
    }

    public List<int> GetToothNumbers()
    {
      return [ToothPositionFdi];
    }

    public IList<string> GetPossibleMappingNames()
    {
      // This yields ["IMPLANT_BRIDGE__ABUTMENT", "IMPLANT_BRIDGE"], with the abutment-specific
      // name listed before the shared service name.
      return [$"{GetServiceName()}__ABUTMENT", GetServiceName()];
    }
  }
}
