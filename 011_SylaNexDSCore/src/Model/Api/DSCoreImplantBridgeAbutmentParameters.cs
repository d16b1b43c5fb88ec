/*
 * Parameters shared by one abutment indication. This class does not implement IDSCoreTreatmentInfo
 * and reaches the notes through its parent's Parameters property and
 * ParentDependentElementToNotesConverter. Every property is noted once per treatment-info group.
 * All values except ToothShade are translated, and ToothShade goes through
 * ToothShadesToNotesConverter.
 */
using SylaNex.DSCore.FormatConversion;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreImplantBridgeAbutmentParameters
  {
    /// <summary>
    /// Uses the same general production-options key as the indication's BridgeProductionOptions,
    /// and a separate description key tells the two notes apart.
    /// </summary>
    [DataMember(Name = "abutmentProductionOptions")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.General.ProductionOptions",
                TranslateValue = true,
                NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup,
                TranslationKeyForDescription = "ScanImport06.Notes.IMPLANT_BRIDGE.AbutmentProductionOptions")]
    public string? AbutmentProductionOptions { get; set; }

    /// <summary>
    /// Unlike its neighbours, this attribute sets no TranslationKey, only value translation.
    /// </summary>
    [DataMember(Name = "bridgeRetention")]
    [AddToNotes(TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
    public string? BridgeRetention { get; set; }

    /// <summary>
    /// The value is translated under the shared material-names key, not under a key of its own.
    /// </summary>
    [DataMember(Name = "materialClass")]
    [AddToNotes(TranslateValue = true,
                TranslationKey = "ScanImport06.Notes.MaterialNames",
                NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup,
                TranslationKeyForDescription = "ScanImport06.Notes.IMPLANT_BRIDGE.MaterialClass")]
    public string? MaterialClass { get; set; }

    [DataMember(Name = "shadeGuide")]
    [AddToNotes(TranslateValue = true,
                TranslationKey = "ScanImport06.Notes.General.ShadeGuide",
                NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
    public string? ShadeGuide { get; set; }

    [DataMember(Name = "toothShade")]
    [AddToNotes(Converter = typeof(ToothShadesToNotesConverter), NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
    public string? ToothShade { get; set; }
  }
}
