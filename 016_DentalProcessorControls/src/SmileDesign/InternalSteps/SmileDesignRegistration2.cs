/*
 * Declares a private handler with an empty body taking a bool.
 */
namespace DentalProcessorControls.SmileDesign.InternalSteps
{
    public class SmileDesignRegistration2
    {
        private void LipCurve_IsClosedChanged(bool isClosed)
        {
        }
    }
}
