/*
 * Serialization contract for a reference to an account, holding its URI, display name and region
 * code.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreAccountReference
{
    [DataMember(Name = "uri")]
    public string? Uri { get; set; }

    [DataMember(Name = "displayName")]
    public string? DisplayName { get; set; }

    [DataMember(Name = "regionCode")]
    public string? RegionCode { get; set; }
}
