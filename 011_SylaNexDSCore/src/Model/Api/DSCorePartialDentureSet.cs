/*
 * Data contract for a set of partial dentures. It exposes its dentures as subgroups, filtered
 * through WhereNotNull, and merges their tooth numbers, dropping duplicates while keeping
 * first-seen order.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCorePartialDentureSet : IDSCoreTreatmentInfo
{
	[DataMember(Name = "dentures")]
	public List<DSCorePartialDenture>? Dentures { get; set; }

	public string GetServiceName() => "PARTIAL_DENTURE_SET";

	public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups() => Dentures?.WhereNotNull().ToList() ?? [];

	public List<int> GetToothNumbers() => GetSubgroups()
		.SelectMany(partialDenture => partialDenture.GetToothNumbers())
		.Distinct()
		.ToList();
}
