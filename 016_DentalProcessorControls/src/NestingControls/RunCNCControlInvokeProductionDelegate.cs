namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    /// <summary>
    /// A delegate method which executes the cnc file.
    /// </summary>
    /// <param name="fnameOfMaterialBlock">To associated material block</param>
    /// <param name="fnameCNC">Name of the CNC file</param>
    /// <param name="machine">On which machine should it be executed</param>
    public delegate bool RunCNCControlInvokeProductionDelegate(RunCNCControl ctrl, string fnameOfMaterialBlock, string fnameCNC, MachineDescriptor machine, bool? enqueue_only, bool warnUserIfCamWarningMessagesExist, out string cncFileNameInProductionQueue, out string cncFileNameInProductionQueueCNCInfo);
}
