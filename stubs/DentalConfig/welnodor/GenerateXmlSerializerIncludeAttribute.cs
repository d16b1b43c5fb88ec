// Stand-in for the CAD host's marker of settings and data classes that its XML serializers include (welnodor.GenerateXmlSerializerIncludeAttribute).
namespace welnodor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class GenerateXmlSerializerIncludeAttribute : Attribute
    {
    }
}
