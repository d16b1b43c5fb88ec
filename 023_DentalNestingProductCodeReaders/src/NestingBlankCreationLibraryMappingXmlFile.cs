using System.Xml;
using System.Xml.Serialization;

namespace DentalNesting.ProductCodeReaders
{
    /// <summary>
    /// An XML file that maps the product codes of blanks to the libraries their nesting blanks are created from.
    /// A file whose root is X loads as the class X_NestingBlankCreationLibraryMappingXmlFile where there is one.
    /// </summary>
    public class NestingBlankCreationLibraryMappingXmlFile
    {
        [XmlElement("Blank")]
        public List<NestingBlankCreationLibraryMapping> Mappings { get; set; } = new List<NestingBlankCreationLibraryMapping>();

        public string GetLibrary(string productCode)
        {
            return Mappings.FirstOrDefault(m => m.ProductCode == productCode)?.Library;
        }

        public static NestingBlankCreationLibraryMappingXmlFile Load(string fileName)
        {
            using var reader = XmlReader.Create(fileName);
            reader.MoveToContent();
            var type = typeof(NestingBlankCreationLibraryMappingXmlFile);
            type = type.Assembly.GetType($"{type.Namespace}.{reader.LocalName}_{type.Name}") ?? type;
            return (NestingBlankCreationLibraryMappingXmlFile)new XmlSerializer(type, new XmlRootAttribute(reader.LocalName)).Deserialize(reader);
        }
    }

    public class NestingBlankCreationLibraryMapping
    {
        [XmlAttribute]
        public string ProductCode { get; set; }

        [XmlAttribute]
        public string Library { get; set; }
    }
}
