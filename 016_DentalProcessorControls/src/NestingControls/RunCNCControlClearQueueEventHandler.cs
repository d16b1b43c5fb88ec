/*
 * Clear-queue callback for a material block file name, returning a nullable bool.
 */
namespace DentalProcessorControls.NestingControls
{
    public delegate bool? RunCNCControlClearQueueEventHandler(string materialBlockFileName);
}
