// Stand-in for the CAD host's DentalConfig.HourGlassHolder (shows the wait cursor while it lives; no UI here).
namespace DentalConfig;

public sealed class HourGlassHolder : IDisposable
{
    public void Dispose() { }
}
