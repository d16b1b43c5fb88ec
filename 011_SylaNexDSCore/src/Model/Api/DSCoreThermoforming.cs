/*
 * Data contract for a thermoforming job on one jaw: production options, undercut blocking, a model
 * title, and an application object that its own converter writes to notes. It counts as jaw-based
 * and covers every tooth that ToothHelper returns for the parsed jaw with JawRange.Full.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Utils;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreThermoforming : IDSCoreTreatmentInfo
{
	[DataMember(Name = "productionOptions")]
	[AddToNotes(TranslationKey = "ScanImport06.Notes.General.ProductionOptions", TranslateValue = true)]
	public string? ProductionOptions { get; set; }

	[DataMember(Name = "blockedOutUndercuts")]
	[AddToNotes(TranslateValue = true)]
	public bool BlockedOutUndercuts { get; set; }

	[DataMember(Name = "modelTitle")]
	[AddToNotes]
	public string? ModelTitle { get; set; }

	[DataMember(Name = "jaw")]
	public string? JawString { get; set; }

	/// <summary>
	/// Missing or unrecognised jaw text parses to Jaw.Unknown rather than failing, and that value
	/// then feeds GetToothNumbers and GetAffectedJaw.
	/// </summary>
	public Jaw Jaw => Enum.TryParse(JawString, true, out Jaw jaw) ? jaw : Jaw.Unknown;

	[DataMember(Name = "application")]
	[AddToNotes(Converter = typeof(ThermoformingToNotesConverter))]
	public DSCoreThermoformingApplication? Application { get; set; }

	public string GetServiceName() => "THERMOFORMING";

	public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups() => [];

	public List<int> GetToothNumbers()
	{
		return Utils.ToothHelper.GetToothNumbersForJaw(Jaw, JawRange.Full);
	}

	public bool IsJawBasedRestoration() => true;
	public Jaw GetAffectedJaw() => Jaw;
}
