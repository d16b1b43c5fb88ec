// Stand-in for the web portal client's request result base (Welnodor.WebPortalClient.Models.PortalResult).
using System.Net;

namespace Welnodor.WebPortalClient.Models
{
    public class PortalResult
    {
        public bool UserLoginRequired { get; init; }

        public bool IsCancelled { get; init; }

        public Exception Exception { get; init; }

        public bool HasException => Exception != null;

        public HttpStatusCode? StatusCode { get; init; }

        public string ErrorReportingAdditionalMessage { get; init; }

        public bool HasErrorReportingAdditionalMessage => !string.IsNullOrEmpty(ErrorReportingAdditionalMessage);

        public bool IsSuccess() => !UserLoginRequired && !IsCancelled && !HasException && !HasErrorReportingAdditionalMessage;
    }
}
