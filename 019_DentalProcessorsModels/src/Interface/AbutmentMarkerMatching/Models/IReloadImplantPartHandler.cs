namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    /// <summary>
    /// The handler for the outcomes of trying to reload a library part.
    /// </summary>
    public interface IReloadImplantPartHandler
    {
        /// <summary>
        /// Directed to by the implant config indicating to always use it regardless.
        /// </summary>
        /// <param name="model">The passed model in case additional properties are wanted.</param>
        void OnUseAnyway(ReloadImplantPartModel model);

        /// <summary>
        /// The user might have been asked to load a library containing mesh(es), however, if the result is not valid, this will be triggered.
        /// </summary>
        /// <param name="model">The passed model in case additional properties are wanted.</param>
        void OnNoLocallyAvailableLibrary(ReloadImplantPartModel model);

        /// <summary>
        /// If prior reload attempts were already made once (the user may cancelled in the Machine Manager), then this will be triggered instead.
        /// </summary>
        /// <param name="model">The passed model in case additional properties are wanted.</param>
        void OnCacheInvalidException(ReloadImplantPartModel model);

        /// <summary>
        /// In case the user wants to confirm with the implant config's credentials (i.e. for accuracy, whether a Machine Manager shows a red or not).
        /// </summary>
        /// <param name="model">The passed model in case additional properties are wanted.</param>
        void OnDoNotUse(ReloadImplantPartModel model);
    }
}
