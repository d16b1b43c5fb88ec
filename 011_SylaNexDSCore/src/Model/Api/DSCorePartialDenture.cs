/*
 * Data contract for one partial denture. Most of its serialized fields are tagged with AddToNotes
 * so their values go into notes grouped per treatment info; some are translated, and the shade
 * goes through a dedicated converter. The type string is kept raw and is also parsed into an enum.
 * The denture reports the partial-denture-set service name, has no subgroups, and lists candidate
 * mapping names from most to least specific.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCorePartialDenture : IDSCoreTreatmentInfo
{
	[DataMember(Name = "type")]
	[AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true)]
	public string? TypeString { get; set; }

	/// <summary>
	/// Parses TypeString ignoring case; null, empty or unrecognised text gives
	/// PartialDentureSetType.Unknown instead of throwing.
	/// </summary>
	public PartialDentureSetType Type => Enum.TryParse<PartialDentureSetType>(TypeString, ignoreCase: true, out var type) ? type : PartialDentureSetType.Unknown;

	[DataMember(Name = "teethFdi")]
	public List<int>? Teeth { get; set; }

	[DataMember(Name = "productionOptions")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.General.ProductionOptions", TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
	public string? ProductionOptions { get; set; }

	[DataMember(Name = "productionUnit")]
	[AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true, TranslationKey = "ScanImport06.Notes.FINAL_RESTORATION.ProductionUnit")]
	public string? ProductionUnit { get; set; }

	[DataMember(Name = "material")]
	[AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true)]
	public string? DentureBaseMaterial { get; set; }

	[DataMember(Name = "materialOther")]
	[AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
	public string? DentureBaseCustomMaterial { get; set; }

	[DataMember(Name = "shade")]
	[AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, Converter = typeof(ToothShadesToNotesConverter))]
	public string? ToothShade { get; set; }

	[DataMember(Name = "gingivaShade")]
	[AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true, TranslationKey = "ScanImport06.Notes.DENTURE_SET.GingivaShade")]
	public string? GingivaShade { get; set; }

	[DataMember(Name = "gingivaShadeOther")]
	[AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslationKey = "ScanImport06.Notes.DENTURE_SET.CustomGingivaShade")]
	public string? CustomGingivaShade { get; set; }

	[DataMember(Name = "aestheticsCategory")]
	[AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true, TranslationKey = "ScanImport06.Notes.DENTURE_SET.AestheticsCategory")]
	public string? AestheticsCategory { get; set; }

	[DataMember(Name = "measurements")]
	[AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true, TranslationKey = "ScanImport06.Notes.DENTURE_SET.Measurements")]
	public string? Measurements { get; set; }

	/// <summary>
	/// Uses the set's name rather than a denture-specific one, so a denture and its enclosing set
	/// report the same service.
	/// </summary>
	public string GetServiceName() => "PARTIAL_DENTURE_SET";

	public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups() => [];

	public List<int> GetToothNumbers() => Teeth ?? [];

	/// <summary>
	/// Ordered most specific first: TypeString "A" with ProductionUnit "B" gives
	/// "PARTIAL_DENTURE_SET__A__B", then "PARTIAL_DENTURE_SET__A", then "PARTIAL_DENTURE_SET". Null
	/// parts interpolate as empty text, so a null unit yields "PARTIAL_DENTURE_SET__A__".
	/// </summary>
	public IList<string> GetPossibleMappingNames()
	{
		return
		[
			$"{GetServiceName()}__{TypeString}__{ProductionUnit}",
			$"{GetServiceName()}__{TypeString}",
			GetServiceName()
		];
	}
}
