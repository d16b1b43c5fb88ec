/*
 * Ties each tracked cloud operation to the cancellation of its remote job. Register records a
 * batch with the flag false, Enlist sets an operation's flag to true once it has a JobId, and
 * disposing the batch handle removes every operation in the batch and asks the AI design provider
 * to cancel the jobs of those whose flag is true. An operation that is enlisted after its batch
 * was disposed has its job cancelled at once. The dictionary is shared by these paths and acts as
 * the only record of enlisted state.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using DentalConfig.Utils.Threading.Tasks;
using SylaNex.AIFeatures.Utilities;

namespace SylaNex.AIFeatures.CloudOperations;

class JobCancellationContext(
	IServiceProvider serviceProvider)
	: IJobCancellationContext
{
	private readonly ILogger _logger = serviceProvider.GetRequiredService<ILogger>();
	private readonly ConcurrentDictionary<ICloudOperation, bool> _operations = new();

	public IAsyncDisposable Register(
		IReadOnlyCollection<ICloudOperation> batch,
		CancellationToken cancellationToken)
	{
		foreach (var item in batch)
		{
			// A duplicate throws, but operations added earlier in the same loop stay registered.
			if (!_operations.TryAdd(item, false))
			{
				throw new InvalidOperationException("failure adding CloudOperation to the JobCancellationContext");
			}
		}

		return new CancellationBatch(batch, this, cancellationToken);
	}

	void IJobCancellationContext.Enlist(
		ICloudOperation operation)
	{
		ArgumentNullException.ThrowIfNull(operation);

		if (string.IsNullOrEmpty(operation.JobId))
		{
			throw new ArgumentException("CloudOperation should have non-empty JobId to be enlisted for job cancellation");
		}

		// The swap succeeds only while the operation is registered and not yet enlisted; it fails
		// when the entry is absent or already true.
		if (!_operations.TryUpdate(operation, true, false))
		{
			// Means that operation was already timed-out and cancelled. We still want to cancel its job:
			_logger.LogInformation(
				"JobCancellationContext: {Operation} {UseCaseId} is timed out - cancelled, but wasn't registered for cancellation explicitely",
				operation.Id, operation.UseCaseId);

			// Puts the entry back as enlisted so that CancelOperationJobs, which only cancels
			// enlisted entries it can remove, picks it up.
			_operations.TryAdd(operation, true);
			CancelOperationJobs([operation], CancellationToken.None)
				.Forget("JobCancellationContext.CancellingTimedOutOperationsJob");
		}

		_logger.LogInformation("{Operation} job {JobId} enlisted for cancellation", operation.Id, operation.JobId);
	}

	async Task CancelOperationJobs(
		IReadOnlyCollection<ICloudOperation> batch,
		CancellationToken cancellationToken)
	{
		List<ICloudOperation> operationsToCancel = [];
		foreach (var item in batch)
		{
			// The non-short-circuit & still evaluates both sides; when removal fails, enlisted is
			// false, so operations that are absent or never enlisted are dropped without
			// cancelling.
			if (_operations.TryRemove(item, out var enlisted) & enlisted)
			{
				operationsToCancel.Add(item);
			}
		}

		if (operationsToCancel.Count > 0)
		{
			_logger.LogInformation("cancelling {JobCount} operation jobs", operationsToCancel.Count);
			var cancelled = await serviceProvider
				.GetRequiredService<IAIDesignProvider>()
				.CancelOperations(operationsToCancel, cancellationToken);
			// Each job is logged with whether the provider's returned collection contains its
			// operation.
			_logger.LogItems(LogLevel.Information,
				operationsToCancel.Select(x => (x.JobId, cancelled.Contains(x))),
				"job cancellation completed:",
				job => $"JobId: {job.JobId} - is cancelled: {job.Item2}");
		}
	}

	private class CancellationBatch(
		IReadOnlyCollection<ICloudOperation> batch,
		JobCancellationContext context,
		CancellationToken cancellationToken)
		: IAsyncDisposable
	{
		/// <summary>
		/// Set only after the cancellation call completes, so a disposal that throws leaves the
		/// batch able to run again on a later dispose.
		/// </summary>
		private bool _disposed;

		public async ValueTask DisposeAsync()
		{
			if (!_disposed)
			{
				await context.CancelOperationJobs(batch, cancellationToken);
				_disposed = true;
			}
		}
	}
}
