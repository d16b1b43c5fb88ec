using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures;

/// <summary>
/// What the AI features need of a treatment, from a full treatment or from its description.
/// </summary>
internal interface IAITreatment
{
    long RecordId { get; }

    string ProjectId { get; }

    Guid? ProjectGuid { get; }

    string? ImportedOrderId { get; }

    TreatmentScanHelper ScanHelper { get; }

    string GetProjectAbsolutePath();

    Treatment? GetFullTreatment();

    IList<ToothWorkReduced>? Teeth { get; }

    bool IsMultidie { get; }
}
