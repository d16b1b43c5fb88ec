/*
 * Holds the token and identity values sent with relayed requests, plus a way to build them from
 * portal authentication data.
 */
using Welnodor.WebPortalClient;

namespace SylaNex.AIFeatures.CloudOperations.Authentication;

internal record AuthenticationInfo(string Jwt, string Username, string DeviceId, string Authority)
{
   /// <summary>
   /// Records compare by value, so any info whose four fields are all empty equals this and gets no
   /// auth headers.
   /// </summary>
   public static readonly AuthenticationInfo Empty = new AuthenticationInfo("","","","");

   public static AuthenticationInfo FromPortalInfo(IAuthenticationInfo info)
   {
      return new AuthenticationInfo(info.AccessToken, info.UserId, info.MachineGuidHW, info.IdentityProvider);
   }
}
