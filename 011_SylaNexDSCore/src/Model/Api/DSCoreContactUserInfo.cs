/*
 * Contact person contract holding a title, given name, family name and email, all as nullable
 * strings from the API.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreContactUserInfo
{
    [DataMember(Name = "title")]
    public string? Title { get; set; }

    [DataMember(Name = "givenName")]
    public string? GivenName { get; set; }

    [DataMember(Name = "familyName")]
    public string? FamilyName { get; set; }

    [DataMember(Name = "email")]
    public string? Email { get; set; }
}
