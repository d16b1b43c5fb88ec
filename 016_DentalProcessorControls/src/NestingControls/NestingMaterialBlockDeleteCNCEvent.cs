namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    /// <summary>
    /// This delegate method is called if the user wants to delete the header of a CNC file. This happens when the material block is deleted, too.
    /// </summary>
    /// <param name="e">The material block</param>
    public delegate void NestingMaterialBlockDeleteCNCEvent(MaterialBlockLibraryEntry e);
}
