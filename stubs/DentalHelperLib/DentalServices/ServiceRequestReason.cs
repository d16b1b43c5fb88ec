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

        // The status text shown for the request while it runs.
        public string Message { get; set; }

        // Shows Message in the host's status text block; the stand-in has none.
        public void UpdateTextBlock() { }

        // The path of the lower jaw image the request made; the stand-in's requests make none.
        public string GetLowerJawPath() => null;
    }
}
