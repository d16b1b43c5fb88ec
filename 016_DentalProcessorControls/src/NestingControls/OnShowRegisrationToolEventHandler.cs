/*
 * Callback taking only the sender, for showing the registration tool.
 */
namespace DentalProcessorControls.NestingControls
{
    public delegate void OnShowRegisrationToolEventHandler(object sender);
}
