/*
 * Data contract for a partial framework on one jaw. It counts as a jaw-based restoration whose
 * tooth numbers are the whole jaw, as ToothHelper returns them for JawRange.Full. Its treatments
 * list is written to notes by a nested converter that ties each treatment to its single FDI tooth
 * position.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Utils;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCorePartialFramework : IDSCoreTreatmentInfo
{
	[DataMember(Name = "jaw")]
	public string? JawString { get; set; }

	/// <summary>
	/// Case-insensitive parse; missing or unrecognised jaw text becomes Jaw.Unknown, which is then
	/// what GetToothNumbers and GetAffectedJaw receive.
	/// </summary>
	public Jaw Jaw => Enum.TryParse(JawString, true, out Jaw jaw) ? jaw : Jaw.Unknown;

	[DataMember(Name = "treatments")]
	[AddToNotes(Converter = typeof(PartialFrameworkToNotesConverter))]
	public List<DSCorePartialFrameworkTreatment>? Treatments { get; set; }

	public string GetServiceName() => "PARTIAL_FRAMEWORK";

	public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups() => [];

	public List<int> GetToothNumbers()
	{
		return ToothHelper.GetToothNumbersForJaw(Jaw, JawRange.Full);
	}

	public bool IsJawBasedRestoration() => true;

	public Jaw GetAffectedJaw() => Jaw;

	public sealed class PartialFrameworkToNotesConverter : ListToNotesConverter<DSCorePartialFrameworkTreatment>
	{
		/// <summary>
		/// Ignores the parent's affected teeth, so each treatment's note is attached only to its
		/// own tooth.
		/// </summary>
		protected override List<int> GetAffectedTeethList(DSCorePartialFrameworkTreatment detail, List<int> parentAffectedTeeth)
		{
			return [detail.ToothPositionFdi];
		}
	}
}
