/*
 * Parameters of one suprastructure indication, noted per treatment-info group through the parent's
 * Parameters property. Compared with the abutment parameters, it has DetentionMaterial and lacks
 * production options and material class.
 */
using SylaNex.DSCore.FormatConversion;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreImplantBridgeSuprastructureParameters
  {
    [DataMember(Name = "bridgeRetention")]
    [AddToNotes(TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
    public string? BridgeRetention { get; set; }

    [DataMember(Name = "detentionMaterial")]
    [AddToNotes(TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
    public string? DetentionMaterial { get; set; }

    [DataMember(Name = "shadeGuide")]
    [AddToNotes(TranslateValue = true,
                TranslationKey = "ScanImport06.Notes.General.ShadeGuide",
                NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
    public string? ShadeGuide { get; set; }

    /// <summary>
    /// The tooth shade is formatted by ToothShadesToNotesConverter instead of plain value
    /// translation.
    /// </summary>
    [DataMember(Name = "toothShade")]
    [AddToNotes(Converter = typeof(ToothShadesToNotesConverter), NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
    public string? ToothShade { get; set; }
  }
}
