using System.Xml.Serialization;

namespace ZendeNo.InterOp._FENDELOR.Model
{
    /// <summary>
    /// A shade of a printer material; BuildStyle, when set, overrides the material's.
    /// </summary>
    public class MaterialShade
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string BuildStyle { get; set; }
    }
}
