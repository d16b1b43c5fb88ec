// Stand-in for the CAD host's DentalConfig.BenchmarkToken, which times the code run while it is held; nothing is timed here.
namespace DentalConfig;

public class BenchmarkToken : IDisposable
{
    public BenchmarkToken(string name)
    {
    }

    public void Dispose()
    {
    }
}
