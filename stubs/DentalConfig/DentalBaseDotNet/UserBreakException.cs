// Stand-in for the CAD host's DentalBaseDotNet.UserBreakException: thrown when the user cancels an operation.
namespace DentalBaseDotNet
{
    public class UserBreakException : Exception
    {
        public UserBreakException()
        {
        }

        public UserBreakException(string message) : base(message)
        {
        }
    }
}
