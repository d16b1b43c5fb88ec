/*
 * Postal address contract read from the order API, with every field nullable. The optional nested
 * ContactUserInfo holds the person to contact at this address, alongside the plain Recipient
 * string.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreAddress
{
    [DataMember(Name = "firstLine")]
    public string? FirstLine { get; set; }

    [DataMember(Name = "secondLine")]
    public string? SecondLine { get; set; }

    [DataMember(Name = "zipCode")]
    public string? ZipCode { get; set; }

    [DataMember(Name = "city")]
    public string? City { get; set; }

    [DataMember(Name = "stateCode")]
    public string? StateCode { get; set; }

    [DataMember(Name = "regionCode")]
    public string? RegionCode { get; set; }

    [DataMember(Name = "recipient")]
    public string? Recipient { get; set; }

    [DataMember(Name = "contactUserInfo")]
    public DSCoreContactUserInfo? ContactUserInfo { get; set; }
}
