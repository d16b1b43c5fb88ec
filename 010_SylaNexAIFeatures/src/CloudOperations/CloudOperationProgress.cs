/*
 * Immutable progress report for one operation: its step position, a message and an optional
 * percentage.
 */
namespace SylaNex.AIFeatures.CloudOperations;

internal record CloudOperationProgress(string OperationId, int Step, int StepCount, string Message)
{
    public double? PercentDone { get; init; }
}
