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

        public string ToSessionEventString() => Reason;
    }
}
