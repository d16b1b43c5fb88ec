// Stand-in for the CAD host's marker for XML serializer generation (welnodor.GenerateXmlSerializerIncludeAttribute).
namespace welnodor
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
    public class GenerateXmlSerializerIncludeAttribute : Attribute
    {
    }
}
