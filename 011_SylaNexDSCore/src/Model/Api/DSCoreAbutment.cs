/*
 * Describes an abutment as received from the order API, with each property mapped by its
 * DataContract name. Most string fields also carry AddToNotes attributes, which mark them for
 * output as per-tooth notes. Their values are translated through keys built from the ScanImport06
 * type name. The shade is the exception and goes through ToothShadesToNotesConverter instead. The
 * implant fields are marked obsolete and refer to the implant on the parent restoration.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// Represents an abutment - usually the part that comes out of the jaw bone.
/// </summary>
[DataContract]
public class DSCoreAbutment
{
    [DataMember(Name = "productionOptions")]
    [AddToNotes(TranslationKey = $"{nameof(ScanImport06)}.Notes.General.ProductionOptions",
        TranslateValue = true,
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ProductionOptions { get; set; }

    [DataMember(Name = "scanBody")]
    [AddToNotes(
        TranslateValue = true,
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ScanBody { get; set; }

    [DataMember(Name = "type")]
    [AddToNotes(
        TranslateValue = true,
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? Type { get; set; }

    [DataMember(Name = "retentionType")]
    [AddToNotes(
        TranslateValue = true,
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? RetentionType { get; set; }

    /// <summary>
    /// Unlike the other fields, a null value is not hidden here.
    /// FallbackTranslationKeyForValueIfNull names the STRAIGHT_SCREW value text to show in its
    /// place.
    /// </summary>
    [DataMember(Name = "screwAccess")]
    [AddToNotes(
        TranslateValue = true,
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually,
        HideIfValueIsNull = false,
        FallbackTranslationKeyForValueIfNull = $"{nameof(ScanImport06)}.Notes.RESTORATION.ScrewAccess.Value.STRAIGHT_SCREW")]
    public string? ScrewAccess { get; set; }

    /// <summary>
    /// The value is translated under the MaterialNames key, while the note's description comes from
    /// a separate RESTORATION.Material key.
    /// </summary>
    [DataMember(Name = "material")]
    [AddToNotes(
        TranslateValue = true,
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually,
        TranslationKeyForDescription = $"{nameof(ScanImport06)}.Notes.RESTORATION.Material",
        TranslationKey = $"{nameof(ScanImport06)}.Notes.MaterialNames")]
    public string? Material { get; set; }

    /// <summary>
    /// The shade is handed to ToothShadesToNotesConverter rather than translated like the
    /// neighbouring fields.
    /// </summary>
    [DataMember(Name = "shade")]
    [AddToNotes(
        Converter = typeof(ToothShadesToNotesConverter),
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? Shade { get; set; }

    [DataMember(Name = "implant")]
    [Obsolete("Use the implant in the parent restoration instead.")]
    public DSCoreAbutmentImplant? Implant { get; set; }

    [DataMember(Name = "implantConnection")]
    [Obsolete("Use the implant in the parent restoration instead.")]
    public DSCoreAbutmentImplantConnectionInfo? ImplantConnection { get; set; }

    [DataMember(Name = "implantManufacturer")]
    [AddToNotes(
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    [Obsolete("Use the implant in the parent restoration instead.")]
    public string? ImplantManufacturer { get; set; }

    [DataMember(Name = "implantLine")]
    [AddToNotes(
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    [Obsolete("Use the implant in the parent restoration instead.")]
    public string? ImplantLine { get; set; }

    [DataMember(Name = "implantDisplayName")]
    [AddToNotes(
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    [Obsolete("Use the implant in the parent restoration instead.")]
    public string? ImplantDisplayName { get; set; }

    /// <summary>
    /// Plain int with no AddToNotes attribute; it stays zero when the order does not set it.
    /// </summary>
    [DataMember(Name = "extraAbutmentScrews")]
    public int ExtraAbutmentScrews { get; set; }
}
