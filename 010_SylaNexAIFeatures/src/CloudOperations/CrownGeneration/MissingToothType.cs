namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

/// <summary>
/// How the crown generation treats a tooth of the request.
/// </summary>
internal enum MissingToothType
{
    Unknown,
    GenerateCrown,
    ResidualDentition,
    ExistingCrown,
    VirtualToothExtraction,
}
