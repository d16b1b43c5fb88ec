// Stand-in for the CAD host's credits service backed by the web portal (DentalServices.Remote.RemoteCreditsService): NaN until the portal answers.
using Welnodor.WebPortalClient;

namespace DentalServices.Remote
{
    public sealed class RemoteCreditsService : ICreditsService
    {
        public event EventHandler TotalCreditsChanged;

        public double TotalCredits { get; private set; } = double.NaN;

        public async Task RefreshTotalCreditsAsync(bool forceUpdate, string reason)
        {
            var portal = WebPortalService.Current;
            if (portal == null)
                return;
            var result = await portal.CloudOperations.GetTotalCreditsAsync(CancellationToken.None).ConfigureAwait(false);
            var credits = result.IsSuccess() ? result.TotalCredits : double.NaN;
            if (!credits.Equals(TotalCredits))
            {
                TotalCredits = credits;
                TotalCreditsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RefreshTotalCreditsAsyncSoon(string reason) => _ = RefreshTotalCreditsAsync(false, reason);

        public void Dispose()
        {
        }
    }
}
