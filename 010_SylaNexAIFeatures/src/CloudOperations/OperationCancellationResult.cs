using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// Reports, for one treatment and operation id, whether cancellation succeeded.
/// </summary>
public record OperationCancellationResult(
	Treatment Treatment,
	string OperationId,
	bool IsCancelled);
