// Stand-in for the web portal client (Welnodor.WebPortalClient.WebPortalService), a sign-in and credits service: nobody is signed in and there are no credits until the caller's own SignIn (or UserLoggedIn) and TotalCredits; there is no interactive login; the cloud URL comes from its CloudUrl setting; the legal document links are those the caller sets.
using System.Collections.Concurrent;
using Welnodor.WebPortalClient.Models;

namespace Welnodor.WebPortalClient
{
    public class WebPortalService
    {
        private record SignedInUser(string AccessToken, string UserId, string MachineGuidHW, string IdentityProvider) : IAuthenticationInfo;

        public WebPortalService()
        {
            CloudOperations = new CloudOperationsClient(this);
        }

        public static WebPortalService Current { get; set; }

        public bool UserLoggedIn { get; set; }

        public ILegalDocumentLinks LegalDocumentLinks { get; set; }

        public event EventHandler AccountLoggedIn;

        public event EventHandler AccountLoggedOut;

        public CloudOperationsClient CloudOperations { get; }

        /// <summary>The cloud backend address handed to signed-in users.</summary>
        public string CloudUrl { get; set; }

        public Uri WebPortalBaseUri { get; set; }

        /// <summary>The operations the account may run.</summary>
        public List<CloudOperationInfo> Operations { get; } = [];

        public double TotalCredits { get; set; }

        public IAuthenticationInfo AuthenticationInfo { get; private set; }

        /// <summary>Reserved operations: uuid to unit count.</summary>
        public ConcurrentDictionary<string, int> Reservations { get; } = new ConcurrentDictionary<string, int>();

        public void SignIn(string userId, string accessToken)
        {
            AuthenticationInfo = new SignedInUser(accessToken, userId, Environment.MachineName, "portal");
            UserLoggedIn = true;
            AccountLoggedIn?.Invoke(this, EventArgs.Empty);
        }

        public void SignOut()
        {
            AuthenticationInfo = null;
            UserLoggedIn = false;
            AccountLoggedOut?.Invoke(this, EventArgs.Empty);
        }

        public bool IsUserLoggedIn() => UserLoggedIn;

        public Task<bool> LoginUserAsync() => Task.FromResult(UserLoggedIn);

        public ILegalDocumentLinks GetLegalDocumentLinks() => LegalDocumentLinks;

        public Task<IAuthenticationInfo> GetAuthenticationInfoAsync() => Task.FromResult(AuthenticationInfo);

        /// <summary>There is no interactive sign-in here: the login succeeds only when a user is already signed in.</summary>
        public Task<bool> LoginUserAsync(string userName, string password, bool interactive, bool remember, bool force, object owner) =>
            Task.FromResult(AuthenticationInfo != null);

        public bool CanOpenAccountProfileInDefaultBrowser() => false;

        public void OpenAccountProfileInDefaultBrowser(string source, string reason, string page, string checkData, string query)
        {
        }

        // The account last logged in; null for none.
        public Models.IAccount ActiveAccount { get; set; }

        public Models.IAccount GetActiveAccount() => ActiveAccount;

        // A login as that user with that identity provider; the stand-in logs in no one and answers the current state.
        public Task<bool> LoginUserAsync(string userId, string identityProvider, bool? silentOnly, bool interactiveOnly) => Task.FromResult(UserLoggedIn);
    }
}
