// Stand-in for the CAD host's welnodor.GenerateXmlSerializerIncludeAttribute.
namespace welnodor;

public class GenerateXmlSerializerIncludeAttribute : Attribute
{
}
