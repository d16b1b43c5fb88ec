// Stand-in for the web portal client (Welnodor.WebPortalClient.WebPortalService), a sign-in service: nobody is signed in unless the caller sets UserLoggedIn; there is no interactive login; the legal document links are those the caller sets.
using Welnodor.WebPortalClient.Models;

namespace Welnodor.WebPortalClient
{
    public class WebPortalService
    {
        public static WebPortalService Current { get; set; }

        public bool UserLoggedIn { get; set; }

        public ILegalDocumentLinks LegalDocumentLinks { get; set; }

        public bool IsUserLoggedIn() => UserLoggedIn;

        public Task<bool> LoginUserAsync() => Task.FromResult(UserLoggedIn);

        public ILegalDocumentLinks GetLegalDocumentLinks() => LegalDocumentLinks;
    }
}
