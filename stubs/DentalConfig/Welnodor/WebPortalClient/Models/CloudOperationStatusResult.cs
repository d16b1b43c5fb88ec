// Stand-in for the web portal's cloud status answer (Welnodor.WebPortalClient.Models.CloudOperationStatusResult).
namespace Welnodor.WebPortalClient.Models
{
    public class CloudOperationStatusResult : PortalResult
    {
        public bool CloudEnabled { get; init; }

        public string CloudUrl { get; init; }

        public IReadOnlyCollection<CloudOperationInfo> Operations { get; init; }
    }
}
