// Stand-in for the CAD host's DentalServices.AuthenticationContext: the authorization of one cloud operation, handed to
// the calls that use it.
namespace DentalServices;

public class AuthenticationContext
{
}
