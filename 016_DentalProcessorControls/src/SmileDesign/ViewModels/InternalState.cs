namespace DentalProcessorControls.SmileDesign.ViewModels;

/// <summary>
/// Used by <see cref="SmileVidUploadViewModel"/> as an internal state to control the visibility of ui blocks in the window.
/// </summary>
public enum InternalState
{
    /// <summary>
    /// Begin is the zero value, so a new state starts at Begin unless set.
    /// </summary>
    Begin,
    ShowUrls,
    BrowseVideo,
    IsValidating,
    AcceptVideo,
    VideoIsAccepted,
    SetupAndSettingsDone,
    IsUploading,
    LinkGenerated,
}
