// Stand-in for the CAD host's description of why an online service request is sent (DentalServices.ServiceRequestReason).
namespace DentalServices
{
    public class ServiceRequestReason
    {
        public ServiceRequestReason(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }

        // The reason as it is written into a session event.
        public string ToSessionEventString() => "Reason=" + Reason;
    }
}
