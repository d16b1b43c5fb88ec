/*
 * Groups the suprastructure implants of an implant bridge over the teeth in ToothPositionsFdi,
 * with production options noted once per group. Parameters go through
 * ParentDependentElementToNotesConverter, and the Implants list goes through a list converter for
 * DSCoreImplantBridgeSuprastructureImplant. DSCoreImplantBridge.GetSubgroups places these after
 * the abutment indications.
 */
using SylaNex.DSCore.FormatConversion;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreImplantBridgeSuprastructureIndication : IDSCoreTreatmentInfo
  {
    /// <summary>
    /// Unlike the abutment indication's production options, this sets no description key.
    /// </summary>
    [DataMember(Name = "productionOptions")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.General.ProductionOptions",
                TranslateValue = true,
                NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
    public string? ProductionOptions { get; set; }

    [DataMember(Name = "parameters")]
    [AddToNotes(Converter = typeof(ParentDependentElementToNotesConverter))]
    public DSCoreImplantBridgeSuprastructureParameters? Parameters { get; set; }

    [DataMember(Name = "implants")]
    [AddToNotes(Converter = typeof(TreatmentInfoListToNotesConverter<DSCoreImplantBridgeSuprastructureImplant>))]
    public List<DSCoreImplantBridgeSuprastructureImplant>? Implants { get; set; }

    [DataMember(Name = "toothPositionsFdi")]
    public List<int>? ToothPositionsFdi { get; set; }

    public string GetServiceName()
    {
      return DSCoreImplantBridge.ServiceName;
    }

    public List<int> GetToothNumbers()
    {
      // A null list gives a new empty list; a list that is set is returned as it is, not copied.
      return ToothPositionsFdi ?? [];
    }

    public string GetTreatmentGroupNoteKey()
    {
      return $"ScanImport06.Notes.IMPLANT_BRIDGE.SuprastructureIndication";
    }
  }
}
