namespace SylaNex.AIFeatures;

/// <summary>
/// Used until the host passes its own check: every submission may proceed.
/// </summary>
internal class DefaultPreSubmitTreatmentsCheck : ICrownOperationPresubmitHook
{
    public Task<bool> CanExecute() => Task.FromResult(true);
}
