// Stand-in for the web portal's credits answer (Welnodor.WebPortalClient.Models.TotalCreditsResult).
namespace Welnodor.WebPortalClient.Models
{
    public class TotalCreditsResult : PortalResult
    {
        public double TotalCredits { get; init; }
    }
}
