namespace DentalProcessorControls
{
    /// <summary>
    /// Mouse wheel handling of the simple tab of the placement control, created for the control it serves.
    /// </summary>
    public class MouseWheelHandler
    {
        public MouseWheelHandler(CorrectPlacementProcessorControlNew control)
        {
            Control = control;
        }

        public CorrectPlacementProcessorControlNew Control { get; }
    }
}
