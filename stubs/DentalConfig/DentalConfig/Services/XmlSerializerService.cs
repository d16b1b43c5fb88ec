// Stand-in for the CAD host's DentalConfig.Services.XmlSerializerService: reads an object from an XML file.
using System.IO;
using System.Xml.Serialization;

namespace DentalConfig.Services;

public class XmlSerializerService : IXmlSerializerService
{
    public T Deserialize<T>(string fileName)
    {
        using var stream = File.OpenRead(fileName);
        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
    }
}
