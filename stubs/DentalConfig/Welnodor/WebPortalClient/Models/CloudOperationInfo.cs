// Stand-in for the web portal's description of a cloud operation the user may run (Welnodor.WebPortalClient.Models.CloudOperationInfo).
namespace Welnodor.WebPortalClient.Models
{
    public class CloudOperationInfo
    {
        public string OperationId { get; init; }

        public bool IsAllowed { get; init; }

        /// <summary>Expected duration in seconds; 0 when unknown.</summary>
        public int ExpectedDuration { get; init; }
    }
}
