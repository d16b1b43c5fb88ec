namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    /// <summary>
    /// This delegate method is called prior to proceceeding to produce a material block
    /// </summary>
    /// <param name="e">The material block</param>
    /// <param name="cancel">Indicates whether the user requested cancellation of the production process</param>
    public delegate void NestingMaterialBlockInvokeCAM(MaterialBlockLibraryEntry e, ref bool cancel);
}
