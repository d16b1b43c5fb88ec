// Stand-in for the CAD host's credits service interface (DentalServices.ICreditsService).
namespace DentalServices
{
    public interface ICreditsService : IDisposable
    {
        event EventHandler TotalCreditsChanged;

        double TotalCredits { get; }

        Task RefreshTotalCreditsAsync(bool forceUpdate, string reason);

        void RefreshTotalCreditsAsyncSoon(string reason);
    }
}
