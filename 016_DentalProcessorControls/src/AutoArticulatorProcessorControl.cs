namespace DentalProcessorControls
{
    using DentalHelperLib;

    /// <summary>
    /// The control of the articulator run without the user: it drives the articulator control, which takes selection changes
    /// in the auto articulator mode only from it.
    /// </summary>
    public class AutoArticulatorProcessorControl : IProcessorControl
    {
    }
}
