/*
 * Data contract for one treatment placed on a partial framework: its kind, material, production
 * options and FDI tooth position. Notes for kind and material are assigned to each tooth
 * individually. The accompanying converter turns only the kind strings CLASP and ATTACHMENT into
 * translated placement messages and produces nothing for any other value.
 */
using System.Diagnostics;
using System.Runtime.Serialization;
using DentalConfig;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
[DebuggerDisplay("{ToothPositionFdi}: {Kind}")]
public class DSCorePartialFrameworkTreatment
{
	[DataMember(Name = "productionOptions")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.General.ProductionOptions", TranslateValue = true)]
	public string? ProductionOptions { get; set; }

	[DataMember(Name = "kind")]
	[AddToNotes(Converter = typeof(PartialFrameworkTreatmentKindToNotesConverter), NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
	public string? KindString { get; set; }

	/// <summary>
	/// Case-insensitive parse; null or unrecognised text yields Unknown rather than an exception.
	/// </summary>
	public PartialFrameworkTreatmentKind Kind => Enum.TryParse<PartialFrameworkTreatmentKind>(KindString, true, out var kind)
		? kind
		: PartialFrameworkTreatmentKind.Unknown;

	[DataMember(Name = "toothPositions")]
	public int ToothPositions { get; set; }

	[DataMember(Name = "material")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.MaterialNames", NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually, TranslateValue = true)]
	public string? Material { get; set; }

	[DataMember(Name = "toothPositionFdi")]
	public int ToothPositionFdi { get; set; }
}

public sealed class PartialFrameworkTreatmentKindToNotesConverter : IPropertyToNotesConverter
{
	public List<AddToNotesResult> Convert(string serviceName, string propertyName, object? value, AddToNotesAttribute? attribute, List<int> affectedTeeth)
	{
		var items = new List<AddToNotesResult>();

		// Non-string values, including null, produce an empty list rather than an error.
		if (value is not string stringValue)
			return items;

		// Unlike the Kind property, this match is case-sensitive: "clasp" falls to the default
		// arm, gets no message and adds no note.
		var message = stringValue switch
		{
			"CLASP" => ConfigBase.Translation["ScanImport06.CaseImport.PlacePartialFrameworkClaspOnTooth"],
			"ATTACHMENT" => ConfigBase.Translation["ScanImport06.CaseImport.PlacePartialFrameworkAttachmentOnTooth"],
			_ => null,
		};

		// At most one result is produced, carrying the caller's affected teeth and attribute
		// unchanged.
		if (message is not null)
			items.Add(new AddToNotesResult
			{
				AffectedTeeth = affectedTeeth,
				Attribute = attribute,
				Message = message
			});

		return items;
	}
}
