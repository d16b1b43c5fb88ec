using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// The user who scanned the case, as sent by the service. Every member is nullable because fields
/// absent from the data stay null.
/// </summary>
[DataContract]
public class DSCoreUser
{
    /// <summary>
    /// UserUriComplete of the welnodor user that scanned the object.
    /// </summary>
    [DataMember(Name = "uri")]
    public string? Uri { get; set; }

    /// <summary>
    /// First name of the welnodor user that scanned the object.
    /// </summary>
    [DataMember(Name = "givenName")]
    public string? GivenName { get; set; }

    /// <summary>
    /// Last name of the welnodor user that scanned the object.
    /// </summary>
    [DataMember(Name = "familyName")]
    public string? FamilyName { get; set; }

    /// <summary>
    /// E-Mail address of the welnodor user that scanned the object.
    /// </summary>
    [DataMember(Name = "email")]
    public string? Email { get; set; }

    /// <summary>
    /// Localized display name of the welnodor user that scanned the object, preferable first and last name.
    /// </summary>
    [DataMember(Name = "title")]
    public string? Title { get; set; }
}
