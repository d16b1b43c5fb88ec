namespace DentalProcessorControls.NestingControls
{
    using DentalNesting;

    /// <summary>
    /// A delegate method which is called if the material block attached cnc file name is (re)created or deleted
    /// </summary>
    /// <param name="ctrl"></param>
    /// <param name="fnameOfMaterialBlock">Material block file name</param>
    /// <param name="added_true_deleted_false">If false the cnc was deleted, if true the cnc was (re)built and if null either all cnc files were removed or a new material block was loaded (n/a)</param>
    public delegate void RunCNCControlChangedCNCFileEventHandler(RunCNCControl ctrl, string fnameOfMaterialBlock, bool? added_true_deleted_false);
}
