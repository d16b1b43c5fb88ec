/*
 * Presents each non-null restoration as a subgroup, writes them to notes through a list converter,
 * and concatenates their FDI tooth positions. Tooth numbers are not deduplicated, so a tooth
 * listed in two restorations appears twice. The service name is virtual so derived set types can
 * report their own.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// Data model for a restoration set.
/// </summary>
[DataContract]
public class DSCoreRestorationCollection : IDSCoreTreatmentInfo
{
	[DataMember(Name = "restorations")]
	[AddToNotes(Converter = typeof(TreatmentInfoListToNotesConverter<DSCoreRestoration>))]
	public List<DSCoreRestoration>? Restorations { get; set; }

	public virtual string GetServiceName() => "RESTORATION_SET";

	public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
		=> Restorations?
			.Where(r => r is not null)
			.Select(r => (IDSCoreTreatmentInfo)r)
			.ToList()
		?? [];

	public List<int> GetToothNumbers()

	{
		var toothNumbers = new List<int>();
		if (Restorations.IsNullOrEmpty()) return toothNumbers;

		foreach (var restoration in Restorations!)
			if (restoration?.ToothPositionsFdi != null)
				toothNumbers.AddRange(restoration.ToothPositionsFdi);

		return toothNumbers;
	}
}
