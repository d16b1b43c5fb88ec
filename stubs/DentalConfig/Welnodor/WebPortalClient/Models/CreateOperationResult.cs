// Stand-in for the web portal's answer to an operation reservation (Welnodor.WebPortalClient.Models.CreateOperationResult).
namespace Welnodor.WebPortalClient.Models
{
    public class CreateOperationResult : PortalResult
    {
        public bool QuotaExceeded { get; init; }

        public string OperationUuid { get; init; }
    }
}
