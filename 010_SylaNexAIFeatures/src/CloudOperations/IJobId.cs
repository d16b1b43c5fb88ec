namespace SylaNex.AIFeatures.CloudOperations;

internal interface IJobId
{
    string Id { get; }
}
