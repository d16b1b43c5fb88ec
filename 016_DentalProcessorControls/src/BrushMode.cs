/*
 * The four modes a brush can be set to, one value each.
 */
namespace DentalProcessorControls
{
    public enum BrushMode
    {
        Bilateral,
        Threshold,
        Eraser,
        BilateralEraser
    }
}
