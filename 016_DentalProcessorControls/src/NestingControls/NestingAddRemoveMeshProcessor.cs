namespace DentalProcessorControls.NestingControls
{
    using DentalProcessors;

    /// <summary>
    /// The add/remove mesh step of the nesting window: it loads and removes the meshes placed in a nesting.
    /// </summary>
    public class NestingAddRemoveMeshProcessor : AddRemoveMeshProcessor
    {
    }
}
