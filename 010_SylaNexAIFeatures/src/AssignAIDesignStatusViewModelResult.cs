using System;
using System.Collections.Generic;
using System.Threading;
using DentalConfig;
using DentalConfig.Utils.Threading.Tasks;
using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.AIFeatures.ViewModels;
using SylaNex.DataAccess.Model.Treatment;
using welnodor.Maintenance;

namespace SylaNex.AIFeatures;

/// <summary>
/// Fire-and-forget holder of the result of <see cref="AIFeaturesClient.AssignAIDesignStatusViewModelAsync(IReadOnlyCollection{ValueTuple{TreatmentDescription, WeakReference{IAIDesignOperationStatusSource}}}, CancellationToken)"/>.
/// </summary>
/// <remarks>
/// <para>Exposes a list of tuples: <br/>
/// - All <see cref="TreatmentDescription"/> given as input paramter of the method, is havingthe same number of items but they might be in different order<br/>
/// - A <see cref="IAIDesignOperationStatusSource"/> as view model - derived from class <see cref="AbstractAIDesignOperationDependentModel"/>.<br/>
/// Each input model will be initialized in separate tasks on their own pace, and the cancellation can disconnect from the tasks that were still pending.<br/>
/// The result will report the number initialized and cancelled but only, if the whole number was still adjuring (therefore, the result will not be claimed to be available).<br/>
/// If so, a session event will be sent to <see cref="ErrorReporting.AddSessionEvent"/> about the numbers.<br/>
/// </para>
/// </remarks>
public sealed class AssignAIDesignStatusViewModelResult : IDisposable
{
	private readonly SharedOperationsAvailability _operationsAvailability;
	private readonly List<(TreatmentDescription Treatment, IAIDesignOperationStatusSource AIDesignModel)> _treatmentAIDesignStatusViewModels = [];
	/// <summary>
	/// Set once by CompareExchange, because the last OnInitialized, RaiseOnCancelled and Dispose
	/// can each reach EmitLogAndStatistics but the statistics must go out only once.
	/// </summary>
	private int _emitLogAndStatisticsStarted;
	private int _assignmentNeverFinishedReported;
	private int _allInitializedRaised;
	private bool _assignmentFinished;
	/// <summary>
	/// Stays 0 until FinishAssignment, so Count reads 0 before that.
	/// </summary>
	private int _expectedCount;

	private int _initializeCallsSettled,
		_initializeCallsDone,
		_initializeCallsDoneWithOperations,
		_initializeCallsDoneWithOperationsFinished,
		_initializeCallsCancelled,
		_initializeCallsFailed;

	private bool _disposing;

	internal AssignAIDesignStatusViewModelResult(SharedOperationsAvailability operationsAvailability)
	{
		_operationsAvailability = operationsAvailability;
	}

	public IReadOnlyList<(TreatmentDescription Treatment, IAIDesignOperationStatusSource AIDesignModel)> TreatmentAIDesignStatusViewModels
		=> _treatmentAIDesignStatusViewModels;

	/// <summary>
	/// Appends one item to <see cref="TreatmentAIDesignStatusViewModels" />.
	/// Only callable between the constructor and <see cref="FinishAssignment" />.
	/// </summary>
	public void Add(TreatmentDescription treatment, IAIDesignOperationStatusSource aidesignmodel)
	{
		// Count is frozen at FinishAssignment; a later Add would never be matched by the settled
		// counter.
		if (_assignmentFinished)
		{
			throw new InvalidOperationException("Add after FinishAssignment: the statistics need a fixed number of models");
		}

		_treatmentAIDesignStatusViewModels.Add((treatment, aidesignmodel));
	}

	/// <summary>
	/// Declares the loader complete: <see cref="Count" /> becomes the number <see cref="Add" /> collected.
	/// Instances never reaching this call are the reported bug's shape.
	/// </summary>
	public void FinishAssignment()
	{
		_assignmentFinished = true;
		// Models that settle before this call cannot trigger OnAllInitialized while Count is 0,
		// so the settled counter is checked here once Count is set.
		Interlocked.Exchange(ref _expectedCount, _treatmentAIDesignStatusViewModels.Count);
		if (_expectedCount > 0 && Volatile.Read(ref _initializeCallsSettled) == _expectedCount)
		{
			RaiseOnAllInitializedOnce();
		}
	}

	public event EventHandler<AssignAIDesignStatusViewModelResult, EventArgs> OnAllInitialized;

	public event EventHandler<AssignAIDesignStatusViewModelResult, EventArgs> OnCancelled;

	/// <summary>
	/// Called by <see cref="AIFeaturesClient.AssignAIDesignStatusViewModelAsync"/> once each assigned model has completed
	/// (or failed), exactly once per model. <paramref name="hasOperations"/> is the initialize call's
	/// return value - readily available from the caller while the model's own status flips asynchronously.
	/// Using a plain method plus events to ensure that the result-event gets raised only once per issue.
	/// </summary>
	public void OnInitialized(
		IAIDesignOperationStatusSource model,
		AIDesignStatusInitializationOutcome outcome,
		bool hasOperations)
	{
		// Must run exactly once per model; an extra call pushes settled past Count and a missing
		// one leaves OnAllInitialized unraised.
		switch (outcome)
		{
			case AIDesignStatusInitializationOutcome.Cancelled:
				Interlocked.Increment(ref _initializeCallsCancelled);
				break;
			case AIDesignStatusInitializationOutcome.Failed:
				Interlocked.Increment(ref _initializeCallsFailed);
				break;
			default:
				if (hasOperations)
				{
					Interlocked.Increment(ref _initializeCallsDoneWithOperations);
					// Status is read at settle time, so a model that completes later is not
					// counted as finished.
					if(model.Status == AIDesignOperationStatus.Completed)
						Interlocked.Increment(ref _initializeCallsDoneWithOperationsFinished);
				}
				Interlocked.Increment(ref _initializeCallsDone);
				break;
		}

		// Interlocked.Increment returns a distinct value per call, so exactly one call sees the
		// final count and raises the event, unless FinishAssignment already did.
		bool finalCountOfInitialized = Interlocked.Increment(ref _initializeCallsSettled) == this.Count;
		if (finalCountOfInitialized)
		{
			RaiseOnAllInitializedOnce();
		}
	}

	/// <summary>
	/// The last model settling and FinishAssignment can both see the final count; the statistics
	/// and OnAllInitialized go out only for the first of them.
	/// </summary>
	private void RaiseOnAllInitializedOnce()
	{
		if (Interlocked.CompareExchange(ref _allInitializedRaised, 1, 0) != 0)
		{
			return;
		}
		EmitLogAndStatistics();
		this.OnAllInitialized?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// A case suddenly became available while this result's move away delay was still running: the
	/// result is still held over possibly more updates. Being no error but an integrative case of the
	/// delay depedancy, the consumer must learn however it no longer needs to hold. Called by the client under its lock.
	/// </summary>
	/// <remarks>
	/// <para><see cref="OnCancelled" /> is used instead of a dedicated event to avoid a third event per consumer that only
	/// differs by <see cref="OnInitialized" />/<see cref="OnAllInitialized" />.</para>
	/// </remarks>
	public void RaiseOnCancelled()
	{
		// every model already settled: cancellation has nothing left to report
		if (this.InitializeCallsSettled >= this.Count) return; 
		// OnCancelled is raised at most once; later calls find IsCancelled already set.
		if (!this.IsCancelled)
		{
			this.IsCancelled = true;
			EmitLogAndStatistics();
			this.OnCancelled?.Invoke(this, EventArgs.Empty);
		}
	}

	public void EmitLogAndStatistics()
	{
		// Without FinishAssignment the totals have no fixed base, so only a one-time session event
		// is sent and no statistics.
		if (!_assignmentFinished)
		{
			// One report per instance - once disposed, the model has nothing left to be visible to.
			if (Interlocked.CompareExchange(ref _assignmentNeverFinishedReported, 1, 0) == 0)
			{
				ErrorReporting.AddSessionEvent($"AssignAIDesignStatusViewModelAssignmentNeverFinished(Settled={_initializeCallsSettled}, IsCancelled={IsCancelled}, IsDisposeCase={_disposing})");
			}
			return;
		}
		// An empty list produces no statistics at all.
		if (this.Count == 0) return;

		if (Interlocked.CompareExchange(ref _emitLogAndStatisticsStarted, 1, 0) == 0)
		{
			int total = this.Count;
			// Counters are copied once; other threads may still increment them, so the report
			// reflects this moment, with Pending = total - settled.
			int settled = _initializeCallsSettled, done = _initializeCallsDone, withOperations = _initializeCallsDoneWithOperations, withOperationsFinished = _initializeCallsDoneWithOperationsFinished,
				cancelled = _initializeCallsCancelled, failed = _initializeCallsFailed;
			ErrorReporting.AddSessionEvent($"AssignAIDesignStatusViewModelStatistics(Initialized={done}, InitializedWithOperations={withOperations}, InitializedWithOperationsFinished={withOperationsFinished}, InitializeCancelled={cancelled}, InitializeFailed={failed}, Pending={total - settled}, IsCancelled={IsCancelled}, IsDisposeCase={_disposing})");

			SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList");
			// Any cancelled model marks the list Cancelled even if every model has settled.
			if (cancelled > 0) SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList.Cancelled");
			else if (settled >= total) SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList.Finished");
			else SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList.Unfinished");
			// With nothing done, only the list-level usage is logged.
			if (done > 0) {
				SolverenAppInfo.StatisticsLogUsageWithCount("AIDesign.TreatmentStatusModel", (uint)done);
				if (withOperations > 0)
				{
					SolverenAppInfo.StatisticsLogUsageWithCount("AIDesign.TreatmentStatusModelHasOperation", (uint)withOperations);
					SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList.HasOperations");
					// Distribution piggyback as UsageType: the percentage is floored to a multiple of 5 and clamped into 5..95,
					// while 0 and 100 get their own metric.
					if (withOperations >= done)
						SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList.HasOperationsPercent.100");
					else
						SolverenAppInfo.StatisticsLogUsage($"AIDesign.TreatmentStatusModelList.HasOperationsPercent.{PercentBucketFlooredBy5(withOperations, done)}");
					if (withOperationsFinished > 0)
					{
						SolverenAppInfo.StatisticsLogUsageWithCount("AIDesign.TreatmentStatusModelHasOperationFinished", (uint)withOperationsFinished);
						SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList.HasOperationsFinished");
						// Using >= lets a full share take the 100 bucket instead of the capped 95.
						if (withOperationsFinished >= withOperations)
							SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList.HasOperationsFinishedPercent.100");
						else
							SolverenAppInfo.StatisticsLogUsage($"AIDesign.TreatmentStatusModelList.HasOperationsFinishedPercent.{PercentBucketFlooredBy5(withOperationsFinished, withOperations)}");
					}
					else
						SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList.HasOperationsFinishedPercent.0");
				}
				else
				{
					SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList.HasNoOperations");
					SolverenAppInfo.StatisticsLogUsage("AIDesign.TreatmentStatusModelList.HasOperationsPercent.0");
				}
			}
		}
	}

	/// <summary>
	/// Example: 7 of 10 gives floor(14) * 5 = 70; 1 of 30 gives 0, clamped to 5; 29 of 30 gives 95.
	/// </summary>
	private static int PercentBucketFlooredBy5(int part, int total)
		=> Math.Clamp((int)(Math.Floor(part / (double) total * 20) * 5), 5, 95);

	public bool IsCancelled { get; private set; }

	public int Count => _expectedCount;

	public int InitializeCallsSettled => _initializeCallsSettled;

	public int InitializeCallsDone => _initializeCallsDone;

	public int InitializeCallsDoneWithOperations => _initializeCallsDoneWithOperations;

	public int InitializeCallsDoneWithOperationsFinished => _initializeCallsDoneWithOperationsFinished;

	public int InitializeCallsCancelled => _initializeCallsCancelled;

	public int InitializeCallsFailed => _initializeCallsFailed;

	public void Dispose()
	{
		// Set before reporting so the session event shows IsDisposeCase=True.
		_disposing = true;
		EmitLogAndStatistics();
		// Dispose does not wait for the availability disposal to complete.
		_operationsAvailability.DisposeAsync().AsTask().Forget("AssignAIDesignStatusViewModelResult");
	}
}
