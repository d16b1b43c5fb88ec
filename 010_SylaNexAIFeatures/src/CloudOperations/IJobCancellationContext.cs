namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// Collects operations whose jobs are to be cancelled on the server.
/// </summary>
internal interface IJobCancellationContext
{
    void Enlist(ICloudOperation operation);
}
