namespace DentalProcessorControls
{
    /// <summary>
    /// The attachment loader's control; the bar control lists library element files by its supported extensions
    /// (those of the freeform loader, FreeformProcessorControl.SupportedExtensions).
    /// </summary>
    public static class LoadAttachmentProcessorControl
    {
        /// <summary>
        /// Compared in lower case, with the leading dot.
        /// </summary>
        public static readonly string[] SupportedExtensions = new[] { ".stl", ".off", ".sdfa", ".obj", ".csdfa", ".drmsdfa" };
    }
}
