/*
 * Crown settings from the order API, with every field written out as a per-tooth note. Production
 * options, material and shade guide are translated under the shared General or MaterialNames keys.
 * The shade skips translation and is handed to ToothShadesToNotesConverter. AbutmentInfo reads
 * this crown's shade as its crown shade.
 */
using SylaNex.DSCore.FormatConversion;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreCrown
{
    [DataMember(Name = "productionOptions")]
    [AddToNotes(TranslationKey = $"{nameof(ScanImport06)}.Notes.General.ProductionOptions",
        TranslateValue = true,
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ProductionOptions { get; set; }

    [DataMember(Name = "material")]
    [AddToNotes(
        TranslateValue = true,
        TranslationKey = $"{nameof(ScanImport06)}.Notes.MaterialNames",
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? Material { get; set; }

    [DataMember(Name = "shadeGuide")]
    [AddToNotes(
        TranslateValue = true,
        TranslationKey = $"{nameof(ScanImport06)}.Notes.General.ShadeGuide",
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? ShadeGuide { get; set; }

    [DataMember(Name = "shade")]
    [AddToNotes(
        Converter = typeof(ToothShadesToNotesConverter),
        NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
    public string? Shade { get; set; }
}
