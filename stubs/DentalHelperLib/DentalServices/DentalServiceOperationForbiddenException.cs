// Stand-in for the CAD host's DentalServices.DentalServiceOperationForbiddenException: a failure reported by an online service.
namespace DentalServices;

public class DentalServiceOperationForbiddenException : DentalServiceException
{
    public DentalServiceOperationForbiddenException(string message = null, Exception inner = null) : base(message, inner) { }
}
