// Stand-in for the CAD host's DentalData.JawMovementDataProvider, the parser of jaw motion measurement files (no parser here: nothing is read).
namespace DentalData
{
    public static class JawMovementDataProvider
    {
        public static JawMovementData LoadDentalMeasurementFile(string fileName) => null;
    }
}
