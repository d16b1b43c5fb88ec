/*
 * Tracks the AI design status of a chosen set of treatments and lets the user submit eligible ones
 * for AI design, or cancel running designs, as one batch. SetSelectedTreatments swaps in a new set
 * of status view models, subscribes to their changes and starts their initialization; each status
 * change then refreshes the counts, the command states and the credit estimate. Submission reloads
 * the treatments from the DAO and hands treatment/operation pairs to the cloud operation monitor.
 * Cancellation asks that monitor to cancel the matching operations. A shared busy counter and a
 * linked cancellation token, cancelled in Dispose, coordinate these overlapping async paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.Threading.Tasks;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.DataAccess;
using SylaNex.DataAccess.Model.Treatment;
using DentalGUIHelper;
using welnodor.Maintenance;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.ViewModels;

using Treatment = global::SylaNex.DataAccess.Model.Treatment.Treatment;

public interface IMultiTreatmentAIDesignViewModel
{
    int SelectedTreatmentCount { get; }
    bool CanCancelTreatments { get; }

    /// <summary>
    /// When ignoreSingleTreatment is true and fewer than two treatments are given, the selection is
    /// left empty. A null watcher manager keeps whichever manager was set before.
    /// </summary>
    void SetSelectedTreatments(IEnumerable<TreatmentDescription> selectedTreatments, bool ignoreSingleTreatment,
        ICloudOperationWatcherManager operationWatcherManager = null);
}

/// <summary>
/// Supplies AI design information for a set of treatments. Triggers AI design submission/cancellation, but treats AI design
/// operations as global not only in view context (instead, the cloud operations component disables either source view if one of the views triggers
/// submission or cancellation). The set of submitted/cancelled treatments is independent of the current grid selection.
/// </summary>
/// <remarks> 
/// Does not take a view model instance due to construction cycle of instance dependency and call sequence (submit/cancel take the currently selected
/// treatments) and we don't dare to introduce a singleton that has to be updated on every business logic event
/// </remarks>
internal class MultiTreatmentAIDesignViewModel : ViewModelBase, IMultiTreatmentAIDesignViewModel, IDisposable
{
    /// <summary>
    /// Holds the status view models of the current selection; this class subscribes to each one's
    /// PropertyChanged and must unsubscribe before removing it.
    /// </summary>
    private readonly List<TreatmentAIDesignStatusViewModel> _selectedTreatments = [];
    private readonly ITreatmentDao _treatmentDao;
    private readonly ICloudOperationMonitor _operationMonitor;
    private readonly WebPortalAccessor _webPortalAccessor;
    private readonly ILogger _logger;

    /// <summary>
    /// Only replaced when a non-null manager is passed in, and may stay null, so every use goes
    /// through a null-conditional call.
    /// </summary>
    private ICloudOperationWatcherManager _operationWatcherManager;

    public MultiTreatmentAIDesignViewModel(ITreatmentDao treatmentDao, ICloudOperationMonitor operationMonitor, WebPortalAccessor webPortalAccessor, ILogger logger,
        CancellationToken cancelAndStopEverythingToken)
    {
        _treatmentDao = treatmentDao;
        _operationMonitor = operationMonitor;
        _webPortalAccessor = webPortalAccessor;
        _logger = logger;
        // Cancelled either by the outer token or by Dispose, so any submit or initialization in
        // flight can stop at its next token check.
        _cancellationTokenSourceForClosing = CancellationTokenSource.CreateLinkedTokenSource(cancelAndStopEverythingToken);
        SubmitTreatmentsCommand = new RelayCommand(async () => await SubmitTreatments(), CanSubmitTreatments);
        CancelTreatmentsCommand = new RelayCommand(async () => await CancelTreatments(), () => CanCancelTreatments);
        // Not awaited: the credit balance is fetched in the background, and the cost estimate is
        // refreshed once it arrives.
        UpdateBalanceData();
    }

    public int SelectedTreatmentCount => _selectedTreatments.Count;

    /// <summary>
    /// Volatile read pairs with the Interlocked.Exchange in Dispose, so async continuations on
    /// other threads see the disposed flag.
    /// </summary>
    bool IsDisposed => Volatile.Read(in _disposeState) != 0;

    public int EligibleTreatmentCount => EligibleTreatments.Count();

    public int CompletedTreatmentCount => _selectedTreatments.Count(IsCompleted);

    public IEnumerable<TreatmentAIDesignStatusViewModel> EligibleTreatments => _selectedTreatments.Where(IsEligible);

    public int CancellableTreatmentCount => _selectedTreatments.Count(IsCancellable);

    /// <summary>
    /// Cancel is offered only while no submit, cancel or initialization is running, because IsBusy
    /// covers all three.
    /// </summary>
    public bool CanCancelTreatments => CancellableTreatmentCount > 0 && !IsBusy;

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // The commands and CanCancelTreatments depend on IsBusy, so they are re-evaluated only
            // when the value actually flips.
            if (Set(() => IsBusy, ref _isBusy, value))
            {
                SubmitTreatmentsCommand.RaiseCanExecuteChanged();
                CancelTreatmentsCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(() => CanCancelTreatments);
            }
        }
    }

    private bool _isBusy;

    /// <summary>
    /// Counts overlapping busy operations: with an initialization and a submit both running the
    /// count is 2, and IsBusy stays true until both have decremented it back to 0.
    /// </summary>
    private int _busyCount;

    private int _disposeState;

    public bool RestartCompleted
    {
        get => _restartCompleted;
        set
        {
            // Eligibility of completed treatments depends on this flag, so counts, command states
            // and the cost estimate are recomputed on change.
            if (Set(() => RestartCompleted, ref _restartCompleted, value))
            {
                RaiseChangeNotifications();
                UpdateCostsEstimation();
            }
        }
    }

    public bool AIDesignAllowResubmittingFinishedProjects => Config.ApplicationSettings.AIDesignAllowResubmittingFinishedProjects;

    public bool? HasSufficientCredits
    {
        get => hasSufficientCredits;
        set => Set(() => HasSufficientCredits, ref hasSufficientCredits, value);
    }

    public bool IsFetchingCredits
    {
        get => isFetchingCredits;
        set => Set(() => IsFetchingCredits, ref isFetchingCredits, value);
    }

    public RelayCommand SubmitTreatmentsCommand { get; }

    public RelayCommand CancelTreatmentsCommand { get; }

    public double? TotalCredits
    {
        get => totalCredits;
        set => Set(() => TotalCredits, ref totalCredits, value);
    }

    public double? RequiredCredits
    {
        get => requiredCredits;
        set => Set(() => RequiredCredits, ref requiredCredits, value);
    }

    public bool RequiredCreditsEstimationExact
    {
        get => requiredCreditsEstimationExact;
        set => Set(() => RequiredCreditsEstimationExact, ref requiredCreditsEstimationExact, value);
    }

    public void SetSelectedTreatments(IEnumerable<TreatmentDescription> selectedTreatments, bool ignoreSingleTreatment,
        ICloudOperationWatcherManager operationWatcherManager = null)
    {
        if (IsDisposed)
            return;

        if (operationWatcherManager != null)
        {
            _operationWatcherManager = operationWatcherManager;
        }

        // Drops the previous initialization task without awaiting it before the list it iterates
        // is replaced.
        _initializeTreatments?.Forget(GetType().Name);
        // Unsubscribing before Clear stops treatments from the old selection from driving
        // notifications here.
        _selectedTreatments.ForEach(x => x.PropertyChanged -= OnTreatmentAIDesignStatusViewModelPropertyChanged);
        _selectedTreatments.Clear();
        RaisePropertyChanged(() => SelectedTreatmentCount);
        RaiseChangeNotifications();
        var selectedTreatmentViewModels = new List<TreatmentAIDesignStatusViewModel>();
        // The object cast followed by Cast<T> throws InvalidCastException if any AIDesignStatus is
        // not a TreatmentAIDesignStatusViewModel.
        selectedTreatmentViewModels.AddRange(selectedTreatments.Select(x => (object)x.AIDesignStatus).Cast<TreatmentAIDesignStatusViewModel>());
        IReadOnlyList<TreatmentAIDesignStatusViewModel> filteredTreatmentViewModels = [.. selectedTreatmentViewModels];
        // Early return leaves the selection empty, so every count reads 0 and no initialization
        // starts.
        if (ignoreSingleTreatment && filteredTreatmentViewModels.Count < 2)
        {
            _logger.LogInformation($"{nameof(MultiTreatmentAIDesignViewModel)}: ai design for single treatment ignored");
            return;
        }

        _selectedTreatments.AddRange(filteredTreatmentViewModels);
        RaisePropertyChanged(() => SelectedTreatmentCount);

        _selectedTreatments.ForEach(x => x.PropertyChanged += OnTreatmentAIDesignStatusViewModelPropertyChanged);
        _initializeTreatments = InitializeTreatments();

        UpdateCostsEstimation();
        // UpdateBalanceData also checks this flag itself; skipping here avoids starting a second
        // fetch while one is pending.
        if (!IsFetchingCredits)
            UpdateBalanceData();
    }

    private void UpdateCostsEstimation()
    {
        // Sums estimated costs over eligible treatments. For costs 5, unknown and 3:
        // RequiredCredits is 8 and the estimate is not exact. With TotalCredits 10,
        // HasSufficientCredits is true; with TotalCredits unknown it is null, which
        // CanSubmitTreatments treats as sufficient.
        var costs = EligibleTreatments.Select(x => x.Operation?.EstimatedCost).ToList();
        var requiredCreditsEstimationExact = costs.All(cost => cost is not null);
        var requiredCredits = costs.Where(cost => cost is not null).Sum(cost => cost!.Value);

        RequiredCredits = requiredCredits;
        RequiredCreditsEstimationExact = requiredCreditsEstimationExact;
        HasSufficientCredits = TotalCredits is {} totalCredits ? requiredCredits <= totalCredits : null;
        SubmitTreatmentsCommand.RaiseCanExecuteChanged();
    }

    private async Task UpdateBalanceData()
    {
        // Guards against overlapping fetches; the finally clears the flag even if the fetch
        // throws, so later calls can fetch again.
        if (IsFetchingCredits)
            return;

        IsFetchingCredits = true;
        try
        {
            TotalCredits = await _webPortalAccessor.GetUserTotalCreditsWithFailureSentinelAsync(CancellationToken.None);
        }
        finally
        {
            IsFetchingCredits = false;
        }
        UpdateCostsEstimation();
    }

    private async Task SubmitTreatments()
    {
        // Increment before the try so that the decrement in finally always balances it, even on an
        // early return.
        IsBusy = ++_busyCount > 0;
        try
        {
            if (IsDisposed)
                return;

            // Tracks this submission with the monitor for the whole method, including the load,
            // and releases it on every exit path.
            using var pendingSubmission = _operationMonitor.TrackPendingSubmission();
            var cancelToken = _cancellationTokenSourceForClosing.Token;
            using (new BackgroundHourGlassHolder())
            {
                List<(Treatment Treatment, ICloudOperation Operation)> designWorkItems = new();
                var eligibleTreatments = EligibleTreatments.ToList();
                if (eligibleTreatments.Count == 0)
                {
                    _logger.LogWarning($"{nameof(MultiTreatmentAIDesignViewModel)}: SubmitTreatments was called without any eligible treatments");
                    return;
                }

                using (_operationWatcherManager?.PauseFurtherTasksHolder())
                {
                    _logger.LogInformation($"{nameof(MultiTreatmentAIDesignViewModel)}: SubmitTreatments was called with {eligibleTreatments.Count} eligible treatments, loading them now ...");
                    // Distinct record IDs are loaded once; loading is not cancelled by the UI,
                    // only by the closing token.
                    var eligibleRecordIds = eligibleTreatments.Select(x => x.Treatment.RecordId).Distinct().ToList();
                    var expectedCount = eligibleRecordIds.Count;
                    var loadedTreatments = await _treatmentDao.LoadMultiple(eligibleRecordIds, false, cancelToken)
                        .ToListAsync(cancelToken);
                    if (loadedTreatments.Count == 0)
                    {
                        _logger.LogWarning($"{nameof(MultiTreatmentAIDesignViewModel)}: SubmitTreatments failed due to failure in loading treatments");
                        return;
                    }
                    if (loadedTreatments.Count != expectedCount)
                        _logger.LogWarning($"{nameof(MultiTreatmentAIDesignViewModel)}: SubmitTreatments requested {expectedCount} treatments, but loaded {loadedTreatments.Count}");
                    // ToDictionary requires unique RecordIds among the loaded treatments; a
                    // duplicate throws and ends up in the general catch below.
                    var loadedLookupById = loadedTreatments.ToDictionary(x => x.RecordId);
                    // Pairs each eligible status with its freshly loaded treatment and its own
                    // operation; eligible items whose record failed to load are dropped and
                    // reported by the count check below.
                    foreach (var eligibleTreatment in eligibleTreatments)
                    {
                        if (loadedLookupById.TryGetValue(eligibleTreatment.Treatment.RecordId, out var treatment))
                            designWorkItems.Add((treatment, eligibleTreatment.Operation));
                    }

                    var nToSubmit = designWorkItems.Count();
                    if (nToSubmit != eligibleTreatments.Count())
                        _logger.LogWarning($"{nameof(MultiTreatmentAIDesignViewModel)}: SubmitTreatments was called with {eligibleTreatments.Count} eligible treatments, but found only {nToSubmit} treatments for operation.");
                    if (nToSubmit == 0)
                        return;

                    SolverenAppInfo.StatisticsLogUsage("AIDesign.SubmitTreatments");
                    SolverenAppInfo.StatisticsLogUsageWithCount("AIDesign.SubmitTreatments.Count", (uint)nToSubmit);
                    // Buckets the count for the usage key by truncating to its leading magnitude:
                    // 7 stays 7, 10 stays 10, 45 becomes 40, 345 becomes 300, 2345 becomes 2000.
                    var wildValue = (uint)nToSubmit;
                    if (wildValue > 1000)
                        wildValue = (wildValue / 1000) * 1000;
                    else if (wildValue > 100)
                        wildValue = (wildValue / 100) * 100;
                    else if (wildValue > 10)
                        wildValue = (wildValue / 10) * 10;

                    var wildKey = "AIDesign.SubmitTreatments.CountH" + wildValue;
                    SolverenAppInfo.StatisticsLogUsage(wildKey);

                    // Last exit point before operations are handed to the monitor; after Add the
                    // submission is not rolled back here.
                    if (cancelToken.IsCancellationRequested || IsDisposed)
                    {
                        _logger.LogInformation($"{nameof(MultiTreatmentAIDesignViewModel)}: SubmitTreatments was cancelled before submitting {nToSubmit} treatments");
                        return;
                    }

                    var numAdded = await _operationMonitor.Add(designWorkItems);
                    if (numAdded != nToSubmit)
                        _logger.LogWarning($"{nameof(MultiTreatmentAIDesignViewModel)}: SubmitTreatments queued {nToSubmit} treatments, but the monitor accepted only {numAdded}.");
                    // The batch notification is raised only for multi-treatment submissions that
                    // the monitor accepted at least partly.
                    if (numAdded > 0 && nToSubmit > 1)
                        NotificationsFacility.Instance.TreatmentsForUnattendedAIDesignSubmitted(designWorkItems.Select(x => x.Treatment).ToList());
                }
            }
        }
        catch (Exception bug) when (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(bug))
        {
            _logger.LogInformation($"{nameof(MultiTreatmentAIDesignViewModel)}: SubmitTreatments was cancelled");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{ViewModel}: SubmitTreatments failed", nameof(MultiTreatmentAIDesignViewModel));
            ErrorReporting.HandleException(ex);
        }
        finally
        {
            IsBusy = --_busyCount > 0;
        }
    }

    private bool CanSubmitTreatments()
    {
        // Unknown sufficiency (null) does not block submission, but a pending credit fetch does,
        // since the estimate may still change.
        return EligibleTreatmentCount > 0 && !IsBusy && (HasSufficientCredits ?? true) && !IsFetchingCredits;
    }

    private async Task CancelTreatments()
    {
        IsBusy = ++_busyCount > 0;
        try
        {
            using (_operationWatcherManager?.PauseFurtherTasksHolder())
            {
                // Snapshots the cancellable items at click time so later status changes do not
                // alter the batch sent to the monitor.
                List<(TreatmentDescription Treatment, ICloudOperation Operation)> cancellableTreatments = _selectedTreatments.Where(IsCancellable)
                    .Select(x => (x.Treatment, x.Operation)).ToList();
                await CancelDesign(cancellableTreatments, true);
            }
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "cancelling the AI designs of the selected treatments failed");
            // Cancellation-like exceptions and those wrapping ObjectDisposedException, such as
            // during shutdown, are only logged and not reported.
            if (!AIFeaturesHelpers.IsOperationCancelledExceptionOrSimilarCause(e) &&
                e.FindInnerExceptionOfType<ObjectDisposedException>() == null)
            {
                ErrorReporting.HandleException(e);
            }
        }
        finally
        {
            IsBusy = --_busyCount > 0;
        }
    }

    private async Task InitializeTreatments()
    {
        IsBusy = ++_busyCount > 0;
        try
        {
            if (IsDisposed)
                return;

            var cancelToken = _cancellationTokenSourceForClosing.Token;
            using (_operationWatcherManager?.PauseFurtherTasksHolder())
            {
                // Initializations of all selected treatments run concurrently; WhenAny handles
                // them in completion order so counts and costs refresh as each one finishes
                // instead of after all of them.
                List<Task> initTasks = [];
                initTasks.AddRange(_selectedTreatments.Select(x => x.Initialize()));

                while (initTasks.Count > 0)
                {
                    Task initDone = null;
                    try
                    {
                        initDone = await Task.WhenAny(initTasks);
                        // Awaiting the finished task rethrows its exception, so a failure in one
                        // treatment is handled here without stopping the loop for the others.
                        await initDone;
                        cancelToken.ThrowIfCancellationRequested();
                    }
                    catch (Exception e)
                    {
                        if (!ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(e))
                        {
                            var failedTreatment = _selectedTreatments.SingleOrDefault(x => x.Initialize() == initDone);
                            if (failedTreatment is not null)
                            {
                                _logger.LogError(e, "error checking AI design eligibility for treatment {CaseId}", failedTreatment.Treatment.CaseId);
                                NotificationsFacility.Instance.AIDesignEligibilityCheckFailed(failedTreatment.Treatment, e);
                            }
                        }
                    }
                    finally
                    {
                        // Removing the finished task is what advances the loop; if WhenAny itself
                        // threw, initDone stays null and nothing is removed.
                        if (initDone is not null)
                            initTasks.Remove(initDone);
                        RaiseChangeNotifications();
                        UpdateCostsEstimation();
                    }

                    // Stops after the current completion once closing is requested; the remaining
                    // tasks are no longer observed.
                    if (cancelToken.IsCancellationRequested)
                        return;
                }
            }
        }
        finally
        {
            IsBusy = --_busyCount > 0;
        }
    }

    private bool IsEligible(TreatmentAIDesignStatusViewModel viewModel)
    {
        // Deleted treatments are never eligible. Completed treatments are eligible only when the
        // application setting allows resubmitting and RestartCompleted is set.
        return !viewModel.IsTreatmentDeleted
               && (viewModel.Status == AIDesignOperationStatus.Available ||
                   viewModel.Status == AIDesignOperationStatus.Failed ||
                   viewModel.Status == AIDesignOperationStatus.FailedNoCredits ||
                   (AIDesignAllowResubmittingFinishedProjects && viewModel.Status == AIDesignOperationStatus.Completed && _restartCompleted));
    }

    private bool IsCompleted(TreatmentAIDesignStatusViewModel viewModel)
    {
        return viewModel.Status == AIDesignOperationStatus.Completed;
    }

    private bool IsCancellable(TreatmentAIDesignStatusViewModel viewModel)
    {
        // Requires an operation, tracking by the monitor and an active status, so treatments that
        // were never submitted through the monitor are not offered for cancellation.
        return viewModel.Operation is not null
               && _operationMonitor.MonitorsTreatment(viewModel.Treatment.RecordId)
               && viewModel.Status is AIDesignOperationStatus.Queued or AIDesignOperationStatus.InProgress or AIDesignOperationStatus.CancelRequested;
    }

    private void OnTreatmentAIDesignStatusViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only status and deletion changes affect eligibility, cancellability and cost, so other
        // property changes are ignored.
        if (e.PropertyName == nameof(TreatmentAIDesignStatusViewModel.Status) || e.PropertyName == nameof(TreatmentAIDesignStatusViewModel.IsTreatmentDeleted))
        {
            RaiseChangeNotifications();
            UpdateCostsEstimation();
        }
    }

    private async Task<int> CancelDesign(IEnumerable<(TreatmentDescription Description, ICloudOperation Operation)> workItems, bool showCancelNotification)
    {
        _logger.LogWarning($"{nameof(MultiTreatmentAIDesignViewModel)}: CancelTreatments of {workItems.Count()} work items");
        SolverenAppInfo.StatisticsLogUsage("AIDesign.CancelTreatments");
        SolverenAppInfo.StatisticsLogUsageWithCount("AIDesign.CancelTreatments.Count", (uint)workItems.Count());

        var pauseWatcherToFreeHibernateResources = _operationWatcherManager?.PauseFurtherTasksHolder();
        try
        {
            // Matches by record ID and operation ID together, so other operations on the same
            // treatment are left alone.
            var itemsHash = workItems
                .Select(x => (x.Description.RecordId, x.Operation.Id))
                .ToHashSet();
            IReadOnlyCollection<OperationCancellationResult> result = await _operationMonitor.TryCancelOperations(
                (treatment, operation) => itemsHash.Contains((treatment.RecordId, operation.Id)),
                showCancelNotification);
            foreach (var cancellationResult in result)
            {
                if (cancellationResult.IsCancelled)
                    _logger.LogInformation("{Operation} for treatment {Treatment} has been cancelled", cancellationResult.OperationId,
                        cancellationResult.Treatment.GetProjectId());
            }

            // Returns how many operations the monitor reports as cancelled, which can be fewer
            // than requested.
            return result.Count(x => x.IsCancelled);
        }
        finally
        {
            // The pause holder is released even when TryCancelOperations throws.
            pauseWatcherToFreeHibernateResources?.Dispose();
        }
    }

    private void RaiseChangeNotifications()
    {
        // Refreshes everything derived from the selection; call it after any change to statuses,
        // the selection or RestartCompleted.
        SubmitTreatmentsCommand.RaiseCanExecuteChanged();
        CancelTreatmentsCommand.RaiseCanExecuteChanged();

        RaisePropertyChanged(() => EligibleTreatmentCount);
        RaisePropertyChanged(() => CancellableTreatmentCount);
        RaisePropertyChanged(() => CompletedTreatmentCount);
        RaisePropertyChanged(() => CanCancelTreatments);
    }

    public void Dispose()
    {
        // Exchange makes disposal run once, even when called concurrently or repeatedly.
        if (Interlocked.Exchange(ref _disposeState, 1) != 0)
            return;

        //schedule cancellation to observe and stop monitor thread activity associated to this instance
        _cancellationTokenSourceForClosing.CancelAsync().ContinueWith(_ => _cancellationTokenSourceForClosing.Dispose(), CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default).Forget(GetType().Name);

        _initializeTreatments?.Forget(GetType().Name);
        _initializeTreatments = null;

        // Unsubscribes so that the status view models no longer keep this instance alive or call
        // into it after disposal.
        _selectedTreatments.ForEach(x => x.PropertyChanged -= OnTreatmentAIDesignStatusViewModelPropertyChanged);
        _selectedTreatments.Clear();
    }

    /// <summary>
    /// The most recent initialization started by SetSelectedTreatments, or null before the first
    /// selection and after Dispose.
    /// </summary>
    private Task _initializeTreatments;
    private bool _restartCompleted;
    private readonly CancellationTokenSource _cancellationTokenSourceForClosing;
    /// <summary>
    /// Null until a credit balance is known; set only by UpdateCostsEstimation.
    /// </summary>
    private bool? hasSufficientCredits;
    private bool isFetchingCredits;
    private double? totalCredits;
    private double? requiredCredits;
    private bool requiredCreditsEstimationExact;
}
