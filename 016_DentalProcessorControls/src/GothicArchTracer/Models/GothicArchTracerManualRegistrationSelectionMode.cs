/*
 * Three manual registration modes with the explicit values -1, 0 and 1.
 */
namespace DentalProcessorControls.GothicArchTracer.Models
{
    public enum GothicArchTracerManualRegistrationSelectionMode
    {
        MoveXY = -1,
        MoveRotateAny = 0,
        MoveZ = 1
    }
}
