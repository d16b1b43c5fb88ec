// Stand-in for the CAD host's DentalServices.DentalServiceException: a failure reported by an online service.
namespace DentalServices;

public class DentalServiceException : Exception
{
    public DentalServiceException(string message = null, Exception inner = null) : base(message, inner) { }
}
