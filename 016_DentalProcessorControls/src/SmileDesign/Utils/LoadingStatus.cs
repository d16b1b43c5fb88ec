namespace DentalProcessorControls.SmileDesign.Utils;

/// <summary>
/// Used combination with nested observable for internal state
/// </summary>
public enum LoadingStatus
{
    /// <summary>
    /// BeforeLoading is the zero value, so an unset status means loading has not started.
    /// </summary>
    BeforeLoading,
    Loading,
    Loaded,
    FailedToLoad,
}
