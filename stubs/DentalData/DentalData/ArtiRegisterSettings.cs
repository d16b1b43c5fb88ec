// Stand-in for the CAD host's DentalData.ArtiRegisterSettings.
namespace DentalData;

public class ArtiRegisterSettings
{
}
