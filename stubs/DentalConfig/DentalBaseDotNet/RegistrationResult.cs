// Stand-in for the CAD host's DentalBaseDotNet.RegistrationResult.
namespace DentalBaseDotNet;

public class RegistrationResult
{
}
