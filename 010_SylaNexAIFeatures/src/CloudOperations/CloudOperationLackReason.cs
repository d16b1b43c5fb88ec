namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// None is the zero value and so the default.
/// </summary>
public enum CloudOperationLackReason
{
    None,
    NotAllowed,
    Unavailable,
}
