namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup
{
    /// <summary>
    /// The info panel of a library view popup, showing the selected library part of type T.
    /// </summary>
    public interface ILibraryViewPopupInfoControl<T>
    {
    }
}
