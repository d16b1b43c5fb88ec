// Stand-in for the CAD host's implant planning settings (DentalData.ImplantPlanning.ApplicationSettingsProviderImplantPlanning).
namespace DentalData.ImplantPlanning
{
    public class ApplicationSettingsProviderImplantPlanning
    {
        public static ApplicationSettingsProviderImplantPlanning Instance { get; } = new ApplicationSettingsProviderImplantPlanning();

        public bool ExtractSurgicalGuideBottomProcessorUseAutoDetection { get; set; }

        public double DefineReferenceObjectsSphereControlPointsOpacity { get; set; }
    }
}
