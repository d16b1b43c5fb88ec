// Stand-in for the CAD host's DentalServices.DentalServiceNotAvailableException: an online service cannot be used.
namespace DentalServices;

public class DentalServiceNotAvailableException : Exception
{
    public DentalServiceNotAvailableException(string message = null, Exception inner = null) : base(message, inner) { }
}
