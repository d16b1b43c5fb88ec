/*
 * Close callback with flags for the cancel button and for not saving data.
 */
namespace DentalProcessorControls.NestingControls
{
    using DentalConfig;

    public delegate void NestingGUIClosedEvent(bool cancelButton, bool dontSaveData);
}
