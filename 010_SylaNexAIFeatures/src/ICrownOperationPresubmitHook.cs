namespace SylaNex.AIFeatures;

/// <summary>
/// The host's check run before operations are submitted; false stops the submission.
/// </summary>
public interface ICrownOperationPresubmitHook
{
    Task<bool> CanExecute();
}
