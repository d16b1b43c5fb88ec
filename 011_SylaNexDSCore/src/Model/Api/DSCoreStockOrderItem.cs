/*
 * Data contract for an ordered stock item with id, description and quantity, each tagged for notes
 * without translation; it reports the STOCK_ITEM service and no teeth or subgroups.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreStockOrderItem : IDSCoreTreatmentInfo
{
	[DataMember(Name = "id")]
	[AddToNotes]
	public string? Id { get; set; }

	[DataMember(Name = "description")]
	[AddToNotes]
	public string? Description { get; set; }

	[DataMember(Name = "quantity")]
	[AddToNotes]
	public int Quantity { get; set; }

	public string GetServiceName() => "STOCK_ITEM";

	public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups() => [];

	public List<int> GetToothNumbers() => [];
}
