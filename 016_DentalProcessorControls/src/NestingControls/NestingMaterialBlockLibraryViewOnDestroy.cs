namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    /// <summary>
    /// This delegate method is invoked as soon as the NestingMaterialBlockLibraryView control is destroyed.
    /// </summary>
    /// <param name="e">The selected material block</param>
    /// <param name="isDeleteAll">True, if A new Material Block will be added, otherwise false</param>
    /// <param name="cancel">The event doesn't need to cancel the method is just void. Actually it sets the CanceNextTime-property to false.</param>
    public delegate void NestingMaterialBlockLibraryViewOnDestroy(MaterialBlockLibraryEntry e, bool isDeleteAll, ref bool cancel);
}
