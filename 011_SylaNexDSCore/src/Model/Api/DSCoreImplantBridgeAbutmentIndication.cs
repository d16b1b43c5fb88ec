/*
 * Groups the abutment implants of an implant bridge over the teeth listed in ToothPositionsFdi.
 * BridgeProductionOptions is noted once per treatment-info group with a translated value.
 * Parameters is handed to ParentDependentElementToNotesConverter, and the Abutments list to a list
 * converter for DSCoreImplantBridgeAbutmentImplant.
 */
using SylaNex.DSCore.FormatConversion;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreImplantBridgeAbutmentIndication : IDSCoreTreatmentInfo
  {
    [DataMember(Name = "bridgeProductionOptions")]
    [AddToNotes(
      TranslationKey = "ScanImport06.Notes.General.ProductionOptions",
      TranslateValue = true,
      NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup,
      TranslationKeyForDescription = "ScanImport06.Notes.IMPLANT_BRIDGE.BridgeProductionOptions")]
    public string? BridgeProductionOptions { get; set; }

    [DataMember(Name = "parameters")]
    [AddToNotes(Converter = typeof(ParentDependentElementToNotesConverter))]
    public DSCoreImplantBridgeAbutmentParameters? Parameters { get; set; }

    [DataMember(Name = "abutments")]
    [AddToNotes(Converter = typeof(TreatmentInfoListToNotesConverter<DSCoreImplantBridgeAbutmentImplant>))]
    public List<DSCoreImplantBridgeAbutmentImplant>? Abutments { get; set; }

    [DataMember(Name = "toothPositionsFdi")]
    public List<int>? ToothPositionsFdi { get; set; }

    public string GetServiceName()
    {
      return DSCoreImplantBridge.ServiceName;
    }

    public List<int> GetToothNumbers()
    {
      // A null list gives a new empty list; otherwise the stored list itself is returned, so a
      // caller that changes it changes this object.
      return ToothPositionsFdi ?? [];
    }

    public string GetTreatmentGroupNoteKey()
    {
      // Fixed key that marks abutment groups, as opposed to the SuprastructureIndication key used
      // by the sibling type.
      return $"ScanImport06.Notes.IMPLANT_BRIDGE.AbutmentIndication";
    }
  }
}
