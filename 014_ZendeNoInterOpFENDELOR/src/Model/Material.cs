using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZendeNo.InterOp._FENDELOR.Model
{
    /// <summary>
    /// A material of the printer software, with the part groups it can print and its shades.
    /// </summary>
    public class Material
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string BuildStyle { get; set; }

        [XmlElement("PartGroup")]
        public List<string> PartGroups { get; set; } = new List<string>();

        [XmlElement("Shade")]
        public List<MaterialShade> Shades { get; set; } = new List<MaterialShade>();
    }
}
