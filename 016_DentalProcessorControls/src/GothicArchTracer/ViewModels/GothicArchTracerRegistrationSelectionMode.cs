namespace DentalProcessorControls.GothicArchTracer.ViewModels
{
    /// <summary>
    /// The selection mode for which correspondence point is being set.
    /// </summary>
    public enum GothicArchTracerRegistrationSelectionMode
    {
        /// <summary>
        /// Left is zero, so an unset value selects Left.
        /// </summary>
        Left,
        Right,
        Middle,
        Correction
    }
}
