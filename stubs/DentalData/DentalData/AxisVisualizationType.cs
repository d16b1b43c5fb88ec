// Stand-in for the CAD host's DentalData.AxisVisualizationType: where a tooth's axes are shown (flags).
namespace DentalData
{
    [Flags]
    public enum AxisVisualizationType
    {
        None = 0,
        ForUIMenu = 1,
    }
}
