// Stand-in for the CAD host's description of why an online service request is sent (DentalServices.ServiceRequestReason).
namespace DentalServices
{
    public class ServiceRequestReason
    {
        public ServiceRequestReason(string reason)
        {
            Reason = reason;
        }

        // A follow-up request: the earlier reason extended by a detail.
        public ServiceRequestReason(ServiceRequestReason reason, string detail)
        {
            Reason = reason?.Reason + "-" + detail;
        }

        public string Reason { get; }

        // When the request was made (UTC).
        public DateTime TimeStampUtc { get; } = DateTime.UtcNow;

        public string ToSessionEventString() => Reason;
    }
}
