// Stand-in for the CAD host's DentalServices.DentalServiceOperationQuotaExceededException: a failure reported by an online service.
namespace DentalServices;

public class DentalServiceOperationQuotaExceededException : DentalServiceException
{
    public DentalServiceOperationQuotaExceededException(string message = null, Exception inner = null) : base(message, inner) { }
}
