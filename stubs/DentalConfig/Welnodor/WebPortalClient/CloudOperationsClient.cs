// Stand-in for the web portal's cloud operations API (Welnodor.WebPortalClient.CloudOperationsClient): answers from the portal stand-in's account state.
using Welnodor.WebPortalClient.Models;

namespace Welnodor.WebPortalClient
{
    public class CloudOperationsClient
    {
        private readonly WebPortalService _portal;

        internal CloudOperationsClient(WebPortalService portal) => _portal = portal;

        /// <summary>Signed in: the cloud URL setting and the account's operations; otherwise login required.</summary>
        public Task<CloudOperationStatusResult> GetStatusAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(_portal.AuthenticationInfo == null
                ? new CloudOperationStatusResult { UserLoginRequired = true }
                : new CloudOperationStatusResult
                {
                    CloudEnabled = !string.IsNullOrEmpty(_portal.CloudUrl),
                    CloudUrl = _portal.CloudUrl,
                    Operations = _portal.Operations.ToList(),
                });
        }

        /// <summary>Reserves an operation of unitCount units: refused with QuotaExceeded when the credits do not cover it.</summary>
        public Task<CreateOperationResult> CreateOperationAsync(string operationId, int unitCount, string channel, string useCaseId, string comment, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_portal.AuthenticationInfo == null)
                return Task.FromResult(new CreateOperationResult { UserLoginRequired = true });
            if (_portal.TotalCredits < unitCount)
                return Task.FromResult(new CreateOperationResult { QuotaExceeded = true, StatusCode = System.Net.HttpStatusCode.PaymentRequired, ErrorReportingAdditionalMessage = "insufficient credits" });
            var uuid = Guid.NewGuid().ToString("N");
            _portal.Reservations[uuid] = unitCount;
            return Task.FromResult(new CreateOperationResult { OperationUuid = uuid });
        }

        public Task<TotalCreditsResult> GetTotalCreditsAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(_portal.AuthenticationInfo == null
                ? new TotalCreditsResult { UserLoginRequired = true }
                : new TotalCreditsResult { TotalCredits = _portal.TotalCredits });
        }
    }
}
