// Stand-in for the CAD host's DentalServices.DentalServiceNotAvailableException: an online service cannot be used.
namespace DentalServices;

public class DentalServiceNotAvailableException : Exception
{
    public DentalServiceNotAvailableException(string message = null, Exception inner = null) : base(message, inner) { }

    // The operation that was not available; null when the whole service is not.
    public OperationIds? OperationId { get; set; }
}
