/*
 * Data contract for shipping details: method, address, tracking URI and id, and an expected time
 * that is a non-nullable DateTime and so holds DateTime.MinValue when never set.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreShippingInfo
{
	[DataMember(Name = "method")]
	public string? Method { get; set; }

	[DataMember(Name = "address")]
	public DSCoreAddress? Address { get; set; }

	[DataMember(Name = "expectTime")]
	public System.DateTime ExpectTime { get; set; }

	[DataMember(Name = "trackingUri")]
	public string? TrackingUri { get; set; }

	[DataMember(Name = "trackingId")]
	public string? TrackingId { get; set; }
}
