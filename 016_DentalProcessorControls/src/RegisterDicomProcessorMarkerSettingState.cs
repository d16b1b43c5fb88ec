/*
 * Negative values mean uninitialized or locked; values 0 to 2 set markers 0 to 2.
 */
namespace DentalProcessorControls
{
    public enum RegisterDicomProcessorMarkerSettingState
    {
        Uninitialized = -2,
        Lock = -1,
        SetMarker0 = 0,
        SetMarker1 = 1,
        SetMarker2 = 2
    }
}
