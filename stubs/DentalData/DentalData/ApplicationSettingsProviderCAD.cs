// Stand-in for the CAD host's application settings of the CAD programs (DentalData.ApplicationSettingsProviderCAD).
using DentalConfig;

namespace DentalData
{
    public class ApplicationSettingsProviderCAD : ApplicationSettingsProviderBase
    {
        public static int CustomerID;

        public string ImplantLibDir { get; set; }

        public bool LibraryFolderThrowOnDirectoryError { get; set; }

        public string SurgicalGuideLibDirStaticOverride { get; set; }
    }
}
