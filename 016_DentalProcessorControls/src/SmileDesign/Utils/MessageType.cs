namespace DentalProcessorControls.SmileDesign.Utils;

/// <summary>
/// Enum to determine the message type
/// </summary>
public enum MessageType
{
    /// <summary>
    /// None is the zero value and so the default for an unset message type.
    /// </summary>
    None,
    Notification,
    MessageBox,
}
