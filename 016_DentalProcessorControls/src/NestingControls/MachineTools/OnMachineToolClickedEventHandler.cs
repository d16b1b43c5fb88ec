/*
 * Handler receiving the sender and the clicked machine tool instance.
 */
namespace DentalProcessorControls.NestingControls.MachineTools
{
    using DentalNesting;

    public delegate void OnMachineToolClickedEventHandler(object sender, MachineTool mt);
}
