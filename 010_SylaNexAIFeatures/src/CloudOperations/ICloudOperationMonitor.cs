using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// The default members delegate to the batch forms. The single Add succeeds only when the batch Add
/// reports exactly 1. TryCancelOperation matches on treatment RecordId and operation Id, and
/// returns the first result, or null when nothing matched. HasItems runs a match-all search, so it
/// costs as much as SearchOperations. The handle from TrackPendingSubmission should be disposed
/// when the submission ends.
/// </summary>
interface ICloudOperationMonitor
{
	/// <summary>
	/// Checks if there are any active operations.
	/// </summary>
	bool HasItems => SearchOperations((_, _) => true).Count > 0;

	/// <summary>
	/// Checks if given treatment monitored by this instance.
	/// </summary>
	bool MonitorsTreatment(long treatmentId);

	/// <summary>
	/// Adds one operation for monitoring.
	/// </summary>
	async Task<bool> Add(Treatment treatment, ICloudOperation operation) =>
		await Add([(treatment, operation)]) == 1;

	/// <summary>
	/// Adds multiple operations for monitoring.
	/// </summary>
	Task<int> Add(IEnumerable<(Treatment treatment, ICloudOperation operation)> items);

	/// <summary>
	/// Attempts to get a running operation by its full identifier.
	/// </summary>
	ICloudOperation? TryGetOperation(long treatmentId, string operationId);

	/// <summary>
	/// Searches for running operations matching predicate.
	/// </summary>
	IReadOnlyCollection<ICloudOperation> SearchOperations(Func<Treatment, ICloudOperation, bool> predicate);

	/// <summary>
	/// Cancels running operation indicated by the treatment and operation ids.
	/// </summary>
	async Task<OperationCancellationResult?> TryCancelOperation(
		IAITreatment treatment, 
		ICloudOperation operation, 
		bool showCancelNotification,
		CancellationToken cancellationToken = default) =>
		(await TryCancelOperations(
				(t, op) => t.RecordId == treatment.RecordId && op.Id == operation.Id,
				showCancelNotification,
				cancellationToken))
			.FirstOrDefault();

	/// <summary>
	/// Cancels all operations matching the predicate from running.
	/// </summary>
	Task<IReadOnlyCollection<OperationCancellationResult>> TryCancelOperations(
		Func<Treatment, ICloudOperation, bool> predicate,
		bool showCancelNotification,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Suspends new operation submissions.
	/// </summary>
	void SuspendSubmissions();

	/// <summary>
	/// Resumes operation submissions after suspension
	/// </summary>
	void ResumeSubmissions();

	/// <summary>
	/// Determines whether there are operations being submitted and not ready yet for tracking.
	/// </summary>
	bool HasPendingSubmissions { get; }

	/// <summary>
	/// Registers a tracking of a cloud operation submission.
	/// </summary>
	/// <returns>IDisposable struct that should be disposed on finish of the submission.</returns>
	IDisposable TrackPendingSubmission();
}
