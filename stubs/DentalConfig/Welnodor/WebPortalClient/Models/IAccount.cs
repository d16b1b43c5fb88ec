// Stand-in for the CAD host's Welnodor.WebPortalClient.Models.IAccount: an account the web portal knows.
namespace Welnodor.WebPortalClient.Models
{
    public interface IAccount
    {
        string UserId { get; }

        string IdentityProvider { get; }
    }
}
