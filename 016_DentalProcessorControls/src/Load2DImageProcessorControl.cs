namespace DentalProcessorControls
{
    using DentalHelperLib;

    /// <summary>
    /// The control of the load 2D image step, opened by the nesting window as a tool window on the nesting it shows.
    /// </summary>
    public class Load2DImageProcessorControl : IProcessorControl
    {
        /// <summary>
        /// The nesting whose scene the image is loaded into.
        /// </summary>
        public DentalNesting.Nesting Nesting { get; set; }
    }
}
