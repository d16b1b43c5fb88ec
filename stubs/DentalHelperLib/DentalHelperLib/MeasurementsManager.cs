// Stand-in for the CAD host's DentalHelperLib.MeasurementsManager: the host's state of measurements.
namespace DentalHelperLib
{
    public static class MeasurementsManager
    {
        // Whether only one measurement is shown at a time.
        public static bool IsSingleMeasurementMode { get; set; }
    }
}
