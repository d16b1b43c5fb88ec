/*
 * Part kinds of a registration device model; None marks no part.
 */
namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice;

public enum ModelPartType
{
    ProstheticPlaneRegister,
    BiteFork,
    Static,
    DynamicRotationAxisCE,
    DynamicRotationAxisBP,
    None
}
