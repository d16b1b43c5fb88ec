// Stand-in for the CAD host's welnodor.GenerateXmlSerializerIncludeAttribute (marks types for the host's XML serializer set).
namespace welnodor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class GenerateXmlSerializerIncludeAttribute : Attribute
    {
    }
}
