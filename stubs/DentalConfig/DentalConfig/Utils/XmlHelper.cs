// Stand-in for the CAD host's XML serialization helper (DentalConfig.Utils.XmlHelper).
using System.IO;
using System.Xml.Serialization;

namespace DentalConfig.Utils
{
    public static class XmlHelper
    {
        public static OpResult SerializeToXml(string fileName, object data)
        {
            try
            {
                using var stream = File.Create(fileName);
                return SerializeToXml(stream, data);
            }
            catch (Exception e)
            {
                return OpResult.FromError(e);
            }
        }

        public static OpResult SerializeToXml(Stream stream, object data)
        {
            new XmlSerializer(data.GetType()).Serialize(stream, data);
            return OpResult.FromSuccess();
        }

        public static OpResult<T> DeserializeFromXml<T>(string fileName)
        {
            try
            {
                using var stream = File.OpenRead(fileName);
                return OpResult.FromSuccess((T)new XmlSerializer(typeof(T)).Deserialize(stream));
            }
            catch (Exception e)
            {
                return OpResult.FromError<T>(e);
            }
        }
    }
}
