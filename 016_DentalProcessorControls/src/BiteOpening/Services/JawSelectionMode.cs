namespace DentalProcessorControls.BiteOpening.Services
{
    /// <summary>
    /// Specifies which jaw is selected for modification in the bite opening views.
    /// </summary>
    public enum JawSelectionMode
    {
        /// <summary>
        /// No jaw is selected.
        /// </summary>
        None,

        /// <summary>
        /// The lower jaw is selected.
        /// </summary>
        Lower,

        /// <summary>
        /// The upper jaw is selected.
        /// </summary>
        Upper,

        /// <summary>
        /// Both jaws are selected.
        /// </summary>
        Both
    }
}
