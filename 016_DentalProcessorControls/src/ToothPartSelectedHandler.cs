/*
 * Callback passing a tooth part and its new selection state.
 */
namespace DentalProcessorControls
{
    using DentalData;

    public delegate void ToothPartSelectedHandler(ToothPart part, bool newState);
}
