// Stand-in for the CAD host's DentalConfig.DentalCommonSettings: settings shared by the design tools.
namespace DentalConfig
{
    public class DentalCommonSettings
    {
        // The tooth zoom of the molars previewed on the slider, as shown.
        public string PreviewValuesOfToothZoom_Molaren { get; set; }
    }
}
