using System.Xml.Serialization;

namespace DentalData
{
    /// <summary>
    /// Only the root element name differs; members serialize exactly as in
    /// ApplicationSettingsProviderCAD.
    /// </summary>
    [XmlRoot("ApplicationSettingsProviderImplantPlanning")]
    public partial class ApplicationSettingsProviderImplantPlanning_ApplicationSettingsProviderCAD
        : ApplicationSettingsProviderCAD
    {
    }
}
