namespace DentalProcessorControls
{
    /// <summary>
    /// Which parts of the scene file are loaded into the main scene: the visible ones, all, the anatomic parts (as they
    /// are, as pre-op model or as visualization object), the imported margins, or the parts added by a registration.
    /// </summary>
    public enum SelectLoadedFilesFromScenePartsSelected
    {
        Visible,
        All,
        Anatomic,
        AnatomicAsPreop,
        AnatomicAsGenericVisualization,
        ImportedMargin,
        RegistrationPartsAdded,
    }
}
