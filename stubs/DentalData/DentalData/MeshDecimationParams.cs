// Stand-in for the CAD host's DentalData.MeshDecimationParams: the parameters of the host's mesh decimation (none are kept here).
namespace DentalData
{
    public static class MeshDecimationParams
    {
        // The host puts its decimation parameters back to their defaults; there are none here.
        public static void Reset()
        {
        }
    }
}
