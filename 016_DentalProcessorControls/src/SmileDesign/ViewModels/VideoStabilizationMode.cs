namespace DentalProcessorControls.SmileDesign.ViewModels;

/// <summary>
/// The available settings for video stabilization.
/// </summary>
public enum VideoStabilizationMode
{
    /// <summary>
    /// Off is the zero value and so the default setting.
    /// </summary>
    Off,
    Light,
    Strong
}
