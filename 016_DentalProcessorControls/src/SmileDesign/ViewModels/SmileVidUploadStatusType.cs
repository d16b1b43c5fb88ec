namespace DentalProcessorControls.SmileDesign.ViewModels;

/// <summary>
/// Status of an upload result.
/// </summary>
public enum SmileVidUploadStatusType
{
    /// <summary>
    /// Success is the zero value, so an unset status reads as success; set Error on purpose.
    /// </summary>
    Success,
    Error,
}
