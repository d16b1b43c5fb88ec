using SylaNex.AIFeatures.CloudOperations;

namespace SylaNex.AIFeatures;

/// <summary>
/// Describes whether an AI-Design operation is available for a model along with the reason it might not be, plus whether it is currently running.
/// </summary>
/// <param name="Operation">The operation itself, or <see langword="null"/> if it is not available (see <paramref name="LackReason"/>).</param>
/// <param name="LackReason">The reason the operation is not available, or <see cref="CloudOperationLackReason.None"/> if it is available.</param>
/// <param name="IsExecuting">Whether the operation is currently running. Only meaningful when <see cref="Operation"/> is not <see langword="null"/>.</param>
internal record AIDesignOperationInfo(
	ICloudOperation? Operation,
	CloudOperationLackReason LackReason,
	bool IsExecuting)
{
	/// <summary>
	/// Available always pairs an operation with LackReason.None, so a non-null Operation and a None
	/// reason go together.
	/// </summary>
	public static AIDesignOperationInfo Available(ICloudOperation operation, bool isExecuting)
		=> new(operation, CloudOperationLackReason.None, isExecuting);

	/// <summary>
	/// Failed always has a null Operation and IsExecuting false, so callers may test Operation
	/// alone.
	/// </summary>
	public static AIDesignOperationInfo Failed(CloudOperationLackReason lackReason)
		=> new(null, lackReason, false);
}
