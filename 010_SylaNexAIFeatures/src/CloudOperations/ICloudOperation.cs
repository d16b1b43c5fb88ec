/*
 * Describes a cloud operation as the rest of the feature sees it: read-only identity, cost,
 * timing, status and fault fields, plus events that report status, finish-time and progress
 * changes. Start submits the operation for a treatment under a rate limiter and returns a
 * disposable to the caller. Track follows an existing operation and receives a job cancellation
 * context it can enlist the operation into. Two cancellation tokens are passed to Start and Track;
 * the second is named for status updates that must still go through when the operation fails.
 */
using System.Threading;
using System.Threading.Tasks;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.CloudOperations;

interface ICloudOperation
{
    public event EventHandler<EventArgs>? StatusChanged;
    public event EventHandler<EventArgs>? ExpectedFinishTimeChanged;
	public event EventHandler<ProgressEventArgs>? Progress;

	public string Id { get; }

	public string AvailabilityHash { get; }

	public double? EstimatedCost { get; }

	public DateTime? ExpectedFinishTime { get; }

	public string? JobId { get; }

	public string? UseCaseId { get; }

	public CloudOperationStatus Status { get; }

	public CloudOperationFaultCode FaultCode { get; }

	public string? FaultDescription { get; }

    public DateTime? StartTime { get; }

    public DateTime? StatusTime { get; }

	public string? SubmittedByUser { get; }

	public DateTime? SubmissionTime { get; }

	Task<IDisposable> Start(
		Treatment treatment, 
		RateLimiter calculationLimiter, 
		CancellationToken cancellationToken,
		CancellationToken cancellationTokenEvenForStatusUpdatesInFailureCases);

    Task Track(
	    IAITreatment treatment,
	    IJobCancellationContext cancellationContext,
	    CancellationToken cancellationToken,
	    CancellationToken cancellationTokenEvenForStatusUpdatesInFailureCases);

    Task<AIDesignPreviewResult> GetDesignPreviews(CancellationToken cancellation);

    Task ReloadStateAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Check whether feature is allowed for given tooth work
    /// </summary>
    /// <param name="toothWork">Tooth work</param>
    /// <returns>True if feature is allowed for given tooth work, false otherwise</returns>
    public static virtual bool IsAllowedFor(ToothWork toothWork) => true;
}
