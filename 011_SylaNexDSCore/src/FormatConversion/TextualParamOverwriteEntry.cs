/*
 * Holds an id and value pair read from XML attributes named id and value, both defaulting to
 * empty.
 */
namespace SylaNex.DSCore.FormatConversion
{
	[welnodor.GenerateXmlSerializerIgnoreAttribute]
	public class TextualParamOverwriteEntry
	{
		[System.Xml.Serialization.XmlAttribute("id")]
		public string Id { get; set; } = string.Empty;

		[System.Xml.Serialization.XmlAttribute("value")]
		public string Value { get; set; } = string.Empty;
	}
}
