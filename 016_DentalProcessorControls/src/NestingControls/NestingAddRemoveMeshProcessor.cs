namespace DentalProcessorControls.NestingControls
{
    using DentalProcessors;

    /// <summary>
    /// The add/remove mesh step of the nesting window: it loads and removes the meshes placed in a nesting.
    /// </summary>
    public class NestingAddRemoveMeshProcessor : AddRemoveMeshProcessor
    {
        /// <summary>
        /// The step works on the nesting window's scene.
        /// </summary>
        public void Init(DentalData.Scene scene)
        {
            SetScene(scene);
        }
    }
}
