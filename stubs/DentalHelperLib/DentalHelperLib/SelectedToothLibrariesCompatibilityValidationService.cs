// Stand-in for the CAD host's SelectedToothLibrariesCompatibilityValidationService: checks the teeth's tooth libraries
// against the system configuration.
using DentalData;

namespace DentalHelperLib
{
    public class SelectedToothLibrariesCompatibilityValidationService
    {
        public static SelectedToothLibrariesCompatibilityValidationService DefaultInstance { get; } = new SelectedToothLibrariesCompatibilityValidationService();

        // The stand-in knows no incompatible libraries.
        public bool CheckConfigurationForTeeth(IEnumerable<Tooth> teeth) => true;
    }
}
