/*
 * Data contract for patient identity data: URI, card id, family and given names, an external
 * source id, and the birthday kept as an unparsed string.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCorePatient
{
	[DataMember(Name = "uri")]
	public string? Uri { get; set; }

	[DataMember(Name = "cardId")]
	public string? CardId { get; set; }

	[DataMember(Name = "familyName")]
	public string? FamilyName { get; set; }

	[DataMember(Name = "givenName")]
	public string? GivenName { get; set; }

	[DataMember(Name = "birthday")]
	public string? Birthday { get; set; }

	[DataMember(Name = "externalSourceId")]
	public DSCoreExternalSourceId? ExternalSourceId { get; set; }
}
