// Stand-in for the web portal client's failed request error (Welnodor.WebPortalClient.Exceptions.FailedRequestException).
namespace Welnodor.WebPortalClient.Exceptions
{
    public class FailedRequestException : Exception
    {
        public FailedRequestException(string message) : base(message) { }
    }
}
