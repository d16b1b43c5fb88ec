// Stand-in for the CAD host's marker that keeps a type out of XML serializer generation (welnodor.GenerateXmlSerializerIgnoreAttribute).
namespace welnodor
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
    public class GenerateXmlSerializerIgnoreAttribute : Attribute
    {
    }
}
