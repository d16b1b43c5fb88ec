/*
 * Apply callback with the selector, the machine descriptor, and a ref bool cancel flag.
 */
namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    public delegate void OnCNCMachineSelectorApplyMachineEventHandler(CNCMachineSelector sender, MachineDescriptor desc, ref bool cancel);
}
