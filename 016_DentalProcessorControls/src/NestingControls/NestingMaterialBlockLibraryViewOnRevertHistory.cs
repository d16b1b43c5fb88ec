namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    /// <summary>
    /// This delegate method is invoked before and after reverting the history.
    /// </summary>
    /// <param name="e">The selected material block</param>
    /// <param name="cancel">The event doesn't need to cancel the method is just void. Actually it sets the CanceNextTime-property to false.</param>
    /// <param name="is_before_revert_otherwise_after">If true the method is invoked before the revert process otherwise if it's set to false the method is invoked after the revert process.</param>
    public delegate void NestingMaterialBlockLibraryViewOnRevertHistory(MaterialBlockLibraryEntry e, ref bool cancel, bool is_before_revert_otherwise_after);
}
