/*
 * Data contract for a link to a parent order, holding a complaint id, a relation string and a URI.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreParentOrderLink
{
	[DataMember(Name = "complaintId")]
	public string? ComplaintId { get; set; }

	[DataMember(Name = "relation")]
	public string? Relation { get; set; }

	[DataMember(Name = "uri")]
	public string? Uri { get; set; }
}
