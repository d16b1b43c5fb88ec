// Stand-in for the CAD host's DentalConfig.UserBreakException.
namespace DentalConfig;

public class UserBreakException : Exception
{
}
