// Stand-in for the host's settings of the lab program (SylaNex.ApplicationSettingsProviderSylaNex): values as set.
using DentalConfig;

namespace SylaNex
{
    public class ApplicationSettingsProviderSylaNex : ApplicationSettingsProviderBase
    {
        public DentalNotation DentalNotation { get; set; }
        public bool ScanImport06ForceAddThirdMolarsToFullJawReconstructions { get; set; }
        public bool ScanImport06SetAntagonistsOnProjectImport { get; set; }
        public bool ScanImport06AddTeethToEmptyJawsOnProjectImport { get; set; }
        public bool ScanImport06AllowCustomAntagonistType { get; set; }
        public string ScanImport06CustomAntagonistType { get; set; }
        public bool ScanImport06ForceUseDefaultMaterialFilter { get; set; }
        public bool ScanImport06DeleteProjectInfoFileOnSuccessfulImport { get; set; }
        public bool ScanImport06DeleteDownloadedCaseFilesOnSuccessfulImport { get; set; }
        public bool ScanImport06DeleteImportInfoWhenOpeningOrderWithIncompleteDataImport { get; set; }
    }
}
