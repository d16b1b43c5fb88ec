namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

/// <summary>
/// Unspecified is the zero value; Ok is separate, so a default value does not mean success.
/// </summary>
internal enum CrownErrorType
{
    Unspecified,
    Ok,
    Unknown,
    Segmentation,
    Crown,
}
