// Stand-in for the host's settings of the lab program (SylaNex.ApplicationSettingsProviderSylaNex): the application settings (ApplicationSettingsDB) under the lab program's name.
using DentalConfig;

namespace SylaNex
{
    public class ApplicationSettingsProviderSylaNex : ApplicationSettingsDB
    {
    }
}
