namespace DentalProcessorControls.NestingControls
{
    using DentalProcessors;

    /// <summary>
    /// The load 2D image step of the nesting window: it loads an image into the nesting's scene; its control is
    /// Load2DImageProcessorControl.
    /// </summary>
    public class NestingLoad2DImageProcessor : Load2DImageProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.Load2DImageProcessorControl";

        /// <summary>
        /// The step works on the nesting window's scene.
        /// </summary>
        public void Init(DentalData.Scene scene)
        {
            SetScene(scene);
        }
    }
}
