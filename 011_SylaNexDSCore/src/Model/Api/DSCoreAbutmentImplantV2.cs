/*
 * Carries the implant under an abutment together with its connection info. Type, id and connection
 * are plain data. Manufacturer, line and display name are emitted as per-tooth notes under their
 * own RESTORATION translation keys and take the place of the obsolete implant fields on
 * DSCoreAbutment.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// Represents an abutment implant with connection info.
/// </summary>
[DataContract]
public class DSCoreAbutmentImplantV2
{
    [DataMember(Name = "type")]
    public string? Type { get; set; }

    [DataMember(Name = "id")]
    public string? Id { get; set; }

    [DataMember(Name = "connection")]
    public DSCoreAbutmentImplantConnectionInfo? Connection { get; set; }

    /// <summary>
    /// TranslateValue is not set here, so the manufacturer text is passed through as given; only
    /// its label uses the translation key.
    /// </summary>
    [DataMember(Name = "manufacturer")]
    [AddToNotes(
        TranslationKey = $"{nameof(ScanImport06)}.Notes.RESTORATION.ImplantManufacturer",
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? Manufacturer { get; set; }

    [DataMember(Name = "line")]
    [AddToNotes(
        TranslationKey = $"{nameof(ScanImport06)}.Notes.RESTORATION.ImplantLine",
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? Line { get; set; }

    [DataMember(Name = "displayName")]
    [AddToNotes(
        TranslationKey = $"{nameof(ScanImport06)}.Notes.RESTORATION.ImplantDisplayName",
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? DisplayName { get; set; }
}
