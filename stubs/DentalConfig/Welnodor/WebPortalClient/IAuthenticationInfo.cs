// Stand-in for the web portal client's signed-in user info (Welnodor.WebPortalClient.IAuthenticationInfo).
namespace Welnodor.WebPortalClient
{
    public interface IAuthenticationInfo
    {
        string AccessToken { get; }

        string UserId { get; }

        string MachineGuidHW { get; }

        string IdentityProvider { get; }
    }
}
