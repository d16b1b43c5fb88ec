/*
 * Defines two serialization contracts that each hold a type and id pair. The first is marked
 * obsolete and points to DSCoreAbutmentImplantV2, while DSCoreAbutmentImplantV2.Connection still
 * uses the connection-info class.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
[Obsolete("Use DSCoreAbutmentImplantV2 instead.")]
public class DSCoreAbutmentImplant
{
    [DataMember(Name = "type")]
    public string? Type { get; set; }

    [DataMember(Name = "id")]
    public string? Id { get; set; }
}

[DataContract]
public class DSCoreAbutmentImplantConnectionInfo
{
    [DataMember(Name = "type")]
    public string? Type { get; set; }

    [DataMember(Name = "id")]
    public string? Id { get; set; }
}
