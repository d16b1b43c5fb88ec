/*
 * Processor states: locked, or setting or positioning an implant or anchor pin.
 */
namespace DentalProcessorControls
{
    public enum ImplantPositioningProcessorState
    {
        Locked,
        SetNewImplant,
        PositionImplant,
        SetNewAnchorPin,
        PositionAnchorPin
    }
}
