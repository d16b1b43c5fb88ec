/*
 * Data contract for one restoration within a restoration set, carrying production choices, fit and
 * spacer settings, thickness, shade, material and tooth positions. Most settings are tagged with
 * AddToNotes in TreatmentInfoGroup mode with translation keys, and the shade goes through the
 * shade converter. The service name extends the set's name with the restoration type, and the
 * tooth numbers come from the FDI positions list.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreRestoration : IDSCoreTreatmentInfo
{
	[DataMember(Name = "productionOptions")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.General.ProductionOptions", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true)]
	public string? ProductionOptions { get; set; }

	[DataMember(Name = "productionUnit")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.FINAL_RESTORATION.ProductionUnit", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true)]
	public string? ProductionUnit { get; set; }

	[DataMember(Name = "type")]
	public string? Type { get; set; }

	[DataMember(Name = "toothPositions")]
	public List<int>? ToothPositions { get; set; }

	[DataMember(Name = "fit")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.FINAL_RESTORATION.Fit", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true)]
	public string? Fit { get; set; }

	[DataMember(Name = "approximalContact")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.FINAL_RESTORATION.ApproximalContact", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true)]
	public string? ApproximalContact { get; set; }

	[DataMember(Name = "occlusalContact")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.FINAL_RESTORATION.OcclusalContact", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true)]
	public string? OcclusalContact { get; set; }

	[DataMember(Name = "radialSpacer")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.FINAL_RESTORATION.RadialSpacer", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true)]
	public string? RadialSpacer { get; set; }

	[DataMember(Name = "occlusalSpacer")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.FINAL_RESTORATION.OcclusalSpacer", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true)]
	public string? OcclusalSpacer { get; set; }

	/// <summary>
	/// Nullable, so an absent thickness stays distinct from zero; unlike most settings here, it
	/// carries no TranslateValue flag.
	/// </summary>
	[DataMember(Name = "thicknessMm")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.FINAL_RESTORATION.Thickness", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
	public double? Thickness { get; set; }

	[DataMember(Name = "shadeGuide")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.General.ShadeGuide", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true)]
	public string? ShadeGuide { get; set; }

	[DataMember(Name = "shade")]
	[AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, Converter = typeof(ToothShadesToNotesConverter))]
	public string? Shade { get; set; }

	/// <summary>
	/// Pontic positions are kept as a separate list and are not included in GetToothNumbers.
	/// </summary>
	[DataMember(Name = "pontic")]
	public List<int>? PonticPositions { get; set; }

	[DataMember(Name = "material")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.MaterialNames", TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
	public string? MaterialName { get; set; }

	[DataMember(Name = "otherMaterial")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.FINAL_RESTORATION.CustomMaterialName", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
	public string? CustomMaterialName { get; set; }

	[DataMember(Name = "toothPositionsFdi")]
	public List<int>? ToothPositionsFdi { get; set; }

	/// <summary>
	/// A null, empty or whitespace-only Type leaves plain "RESTORATION_SET"; Type "CROWN" gives
	/// "RESTORATION_SET.CROWN". The type is appended as received, with no trimming or case change.
	/// </summary>
	public string GetServiceName()
	{
		var serviceName = "RESTORATION_SET";
		if (!string.IsNullOrWhiteSpace(Type))
			serviceName += $".{Type}";
		return serviceName;
	}

	public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups() => [];

	/// <summary>
	/// Returns the stored list itself when present, so a caller that modifies the result also
	/// changes this restoration.
	/// </summary>
	public List<int> GetToothNumbers() => ToothPositionsFdi ?? [];
}
