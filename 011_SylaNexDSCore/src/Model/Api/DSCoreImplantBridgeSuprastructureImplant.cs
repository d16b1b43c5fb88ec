/*
 * One implant under a suprastructure indication, at a single FDI tooth position. Its impression
 * level, manufacturer, abutment and implant display names and scan body are noted per tooth.
 * Compared with the abutment implant it adds ImpressionLevel and AbutmentDisplayName and has no
 * ImplantLine. Only the ImpressionLevel and ScanBody values are translated.
 */
using SylaNex.DSCore.FormatConversion;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreImplantBridgeSuprastructureImplant : IDSCoreTreatmentInfo
  {
    /// <summary>
    /// No TranslationKey is set here, while the manufacturer, implant name and scan body reuse the
    /// shared RESTORATION keys.
    /// </summary>
    [DataMember(Name = "impressionLevel")]
    [AddToNotes(NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually, TranslateValue = true)]
    public string? ImpressionLevel { get; set; }

    [DataMember(Name = "implantManufacturer")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.RESTORATION.ImplantManufacturer", NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ImplantManufacturer { get; set; }

    [DataMember(Name = "abutmentDisplayName")]
    [AddToNotes(NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? AbutmentDisplayName { get; set; }

    [DataMember(Name = "implantDisplayName")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.RESTORATION.ImplantDisplayName", NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ImplantDisplayName { get; set; }

    [DataMember(Name = "scanBody")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.RESTORATION.ScanBody", TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ScanBody { get; set; }

    /// <summary>
    /// Non-nullable, so an absent value deserializes as 0 and GetToothNumbers then returns [0].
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
      // Returns ["IMPLANT_BRIDGE__SUPRASTRUCTURE", "IMPLANT_BRIDGE"], with the specific name
      // first.
      return [$"{GetServiceName()}__SUPRASTRUCTURE", GetServiceName()];
    }
  }
}
