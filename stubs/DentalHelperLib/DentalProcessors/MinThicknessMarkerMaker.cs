// Stand-in for the CAD host's DentalProcessors.MinThicknessMarkerMaker: marks where a part is thinner than its minimum thickness.
using DentalData;

namespace DentalProcessors
{
    public static class MinThicknessMarkerMaker
    {
        // The message of the part's last minimum thickness enforcement, when a violation above the threshold remained (in its mesh data).
        public static string GetLastAssureThicknessErrorMessageRemainingMinThicknessViolationOfPartIfAboveThreshold(ToothPart part) =>
            part?.GetMeshData_String("LastAssureThicknessErrorMessageRemainingMinThicknessViolation");
    }
}
