namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// The operation id a cloud operation type is known by, readable without an instance.
/// </summary>
internal interface IOperationId
{
    static abstract string Oid { get; }
}
