/*
 * Tracks a set of design-operation status sources and turns their statuses into UI-bound values:
 * counts per status, a running flag, ETA texts and times, and the treatments a navigator can jump
 * to. Status changes are debounced and then marshalled to the UI dispatcher, where counts,
 * property notifications, ETA texts and OverallStateChanged run in that order. The cancellation
 * token is checked between each of those steps. Expected-finish-time changes skip the debouncer
 * and refresh only the ETA values, and they are subscribed only when the ETA display option is set
 * at construction. Dispose unsubscribes from every source and then disposes the debouncer.
 */
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.Threading.Tasks;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using EnumerableExtensions;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// A keeper of run-time information of the presence of a job running by
/// the platform. This is a position on the left side of the screen,
/// like a status bar.
/// </summary>
/// <seealso cref="AIDesignHeartImageView"/>
public class AIDesignMonitoringViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Statuses treated as running for SelectAllRunningTreatments. This set is wider than the ETA
    /// query, which takes only Running sources that have a start time.
    /// </summary>
    private static readonly AIDesignOperationStatus[] StatusesSelectedAsAllRunning =
    [
        AIDesignOperationStatus.UploadPending,
        AIDesignOperationStatus.Starting,
        AIDesignOperationStatus.Running
    ];

    /// <summary>
    /// Filled once in the constructor. UpdateCounts and UpdateEtaTexts query it, and Dispose uses
    /// it to unsubscribe.
    /// </summary>
    private readonly List<IAIDesignOperationStatusSource> _statusSources = [];
    private readonly Debouncer _debouncer;
    private readonly CancellationToken _cancelAndStopEverythingToken;
    private readonly Action<IReadOnlyList<TreatmentDescription>> _selectTreatments;
    /// <summary>
    /// Replaced on every UpdateEtaTexts call. It is ordered by remaining time, with unknown ETAs
    /// last.
    /// </summary>
    private IReadOnlyList<TreatmentDescription> _runningTreatments = [];
    private TreatmentDescription _expectedNextTreatmentFinished;
    private readonly bool _displayNextProjectEtaOnLoadScreen;

    /// <summary>
    /// Set by Dispose and read by the finish-time handler so ETA updates stop once teardown begins.
    /// Volatile makes the write visible to reads on other threads.
    /// </summary>
    private volatile bool _disposing;
    private string _designIsRunningText;
    private string _nextProjectEtaText;
    private DateTime? _nextProjectStartTime;
    private DateTime? _nextProjectFinishTime;
    private string _allRunningProjectsEtaText;
    private DateTime? _allRunningStartTime;
    private DateTime? _allRunningFinishTime;
    private bool _isPopupOpen;

    /// <summary>
    /// Create a monitoring context that listens to changes in the given <paramref name="statusSources"/>
    /// and provides some features out of it, like a UI presented as the bottom-left heart image.
    /// </summary>
    /// <param name="statusSources">A list of source of job statuses to follow.</param>
    /// <param name="selectTreatments">Ensures the given treatments are displayed on the navigator.</param>
    /// <param name="displayNextProjectEtaOnLoadScreen">If set, an expected duration of the running projects is displayed in addition to the design hearts.</param>
    /// <param name="cancelAndStopEverythingToken"></param>
    public AIDesignMonitoringViewModel(IEnumerable<IAIDesignOperationStatusSource> statusSources,
        Action<IReadOnlyList<TreatmentDescription>> selectTreatments, bool displayNextProjectEtaOnLoadScreen,
        CancellationToken cancelAndStopEverythingToken)
    {
        _selectTreatments = selectTreatments;
        _displayNextProjectEtaOnLoadScreen = displayNextProjectEtaOnLoadScreen;
        _cancelAndStopEverythingToken = cancelAndStopEverythingToken;
        // Created before any subscription, so a status event raised during subscription already
        // finds a debouncer to fire.
        _debouncer = new Debouncer(
            TimeSpan.FromMilliseconds(Config.ApplicationSettings.AIDesignStatusChangeEventsDebounceIntervalInMilliseconds),
            OnDebounceElapsed, false, null);

        _statusSources.AddRange(statusSources);

        statusSources.ForEach(x =>
        {
            x.StatusChanged += OnSourceStatusChanged;

            // Finish-time events matter only for ETA display, so they are subscribed only when
            // that option is set.
            if (_displayNextProjectEtaOnLoadScreen)
            {
                x.ExpectedFinishTimeChanged += OnSourceExpectedFinishTimeChanged;
            }
        });

        // Initial values are computed synchronously so that bindings read a populated state. No
        // OverallStateChanged is raised here.
        UpdateCounts();
        UpdateEtaTexts();
    }

    /// <summary>
    /// Display reported statuses and the current count of them.
    /// </summary>
    public IReadOnlyCollection<AIDesignOperationStatusCount> StatusCounts { get; private set; }

    /// <summary>
    /// Is there any job currently running?
    /// </summary>
    public bool IsAnyOperationRunning { get; private set; }

    public string DesignIsRunningText => _designIsRunningText;
    public string NextProjectEtaText => _nextProjectEtaText;
    public DateTime? NextProjectStartTime => _nextProjectStartTime;
    public DateTime? NextProjectFinishTime => _nextProjectFinishTime;
    public string AllRunningProjectsEtaText => _allRunningProjectsEtaText;
    public DateTime? AllRunningStartTime => _allRunningStartTime;
    public DateTime? AllRunningFinishTime => _allRunningFinishTime;
    
    /// <summary>
    /// Occurs when the overall design state changes, i.e. <see cref="StatusCounts"/>.
    /// </summary>
    public event EventHandler<EventArgs> OverallStateChanged = (_, _) => { };

    public bool IsPopupOpen
    {
        get => _isPopupOpen;
        set
        {
            // Set returns true only when the value actually changes. The ETA values are therefore
            // refreshed only on the transition to open, so remaining times are current when the
            // popup shows.
            if(Set(() => IsPopupOpen, ref _isPopupOpen, value) && value)
            {
                UpdateEtaTexts();
            }
        }
    }
    
    /// <summary>
    /// The target is chosen by UpdateEtaTexts as the running design with the least remaining time.
    /// Nothing happens when there is none.
    /// </summary>
    public void NavigateToExpectedNextTreatmentFinished()
    {
        if (_expectedNextTreatmentFinished is { } t)
        {
            _selectTreatments?.Invoke([t]);
        }
    }

    /// <summary>
    /// Passes UploadPending, Starting and Running treatments that are not null, ordered with the
    /// soonest finish first.
    /// </summary>
    public void SelectAllRunningTreatments()
    {
        if (_runningTreatments.Count > 0)
        {
            _selectTreatments?.Invoke(_runningTreatments);
        }
    }

    private void OnSourceStatusChanged(object? sender, EventArgs? e)
    {
        try
        {
            // A status event that races with Dispose can reach the disposed debouncer. The
            // exception is swallowed so the source raising the event is not disturbed.
            _debouncer.Fire();
        }
        catch (ObjectDisposedException)
        {
            // this is thread synchronization in a nutshell, important read below:
            // https://learn.microsoft.com/en-us/dotnet/standard/events/how-to-use-events-to-raise-and-consume-exceptions#determining-when-you-can-throw-an-exception
        }
    }

    private void OnSourceExpectedFinishTimeChanged(object? sender, EventArgs? e)
    {
        // Unlike the status path, this one is not debounced, so each finish-time change refreshes
        // the ETA values.
        if (_disposing || _cancelAndStopEverythingToken.IsCancellationRequested)
        {
            return;
        }

        try
        {
            UpdateEtaTextsOnUiThread();
        }
        catch (Exception ex)
        {
            // The inner exception is wrapped under a fixed message, so reports point to this ETA
            // update path.
            ErrorReporting.HandleException(new Exception("AIDesignMonitoringEtaUpdateError", ex), true);
        }
    }

    /// <summary>
    /// Called by the debouncer once events stop for the configured interval. The whole refresh is
    /// queued on the UI dispatcher at Normal priority.
    /// </summary>
    private void OnDebounceElapsed() => DispatcherHelper.TryBeginInvokeOnUiDispatcher(() =>
    {
        // Checked before each step, so a cancellation requested mid-refresh skips the remaining
        // steps, including the event.
        if (_cancelAndStopEverythingToken.IsCancellationRequested)
        {
            return;
        }

        UpdateCounts();

        if (_cancelAndStopEverythingToken.IsCancellationRequested)
        {
            return;
        }

        // StatusCounts and IsAnyOperationRunning have plain private setters, so their
        // notifications are raised here by hand after UpdateCounts.
        RaisePropertyChanged(() => StatusCounts);
        RaisePropertyChanged(() => IsAnyOperationRunning);

        if (_cancelAndStopEverythingToken.IsCancellationRequested)
        {
            return;
        }

        // Although this already runs on the UI thread, it queues a further dispatcher call, so the
        // ETA update runs after this callback finishes.
        UpdateEtaTextsOnUiThread();

        if (_cancelAndStopEverythingToken.IsCancellationRequested)
        {
            return;
        }

        // Raised last, so handlers see updated counts. The queued ETA update may not have run yet.
        OverallStateChanged(this, new EventArgs());
    }, DispatcherPriority.Normal);

    private void UpdateCounts()
    {
        // Counts only four statuses and orders the groups by the enum's numeric value. For
        // example, sources Running, Running and UploadPending give (UploadPending, 1) and
        // (Running, 2), in enum order.
        var counts = _statusSources
            .Where(x => x.Status is AIDesignOperationStatus.CheckingForQualification or AIDesignOperationStatus.UploadPending or AIDesignOperationStatus.Starting or AIDesignOperationStatus.Running)
            .Select(x => x.Status)
            .GroupBy(x => x)
            .Where(x => x.Count() > 0)
            .Select(x => new AIDesignOperationStatusCount(x.Key, x.Count()))
            .OrderBy(x => x.Status)
            .ToList();

        // Null rather than an empty list when no source is in a counted status.
        StatusCounts = counts.Count > 0 ? counts : null;

        // True only when at least one source is Running. Sources that are pending or starting do
        // not count.
        IsAnyOperationRunning = counts.Any(x => x.Status == AIDesignOperationStatus.Running);
    }

    private void UpdateEtaTexts()
    {
        // Entries whose RemainingUntil is null are dropped. The ascending sort puts the soonest
        // finish at index 0 and the latest at the end.
        var runningDesignsWithExpectedFinishTimes = _statusSources
            .Where(x => x.Status == AIDesignOperationStatus.Running && x.OperationStartTime.HasValue)
            .Select(x => (Treatment: x.Treatment, StartTime: x.OperationStartTime, ExpectedFinishTime: x.ExpectedFinishTime, Eta: DurationDisplay.RemainingUntil(x.ExpectedFinishTime)))
            .Where(x => x.Eta.HasValue)
            .OrderBy(x => x.Eta.Value)
            .ToList();

        // This default stays when no ETA is known or the ETA display option is off.
        var text = ConfigBase.Translation["AIDesign.AIDesignMonitoringView.DesignIsRunning"];
        string nextProjectEtaText = null;
        DateTime? nextProjectStartTime = null;
        DateTime? nextProjectFinishTime = null;
        string allRunningProjectsEtaText = null;
        DateTime? allRunningStartTime = null;
        DateTime? allRunningFinishTime = null;
        TreatmentDescription expectedNextTreatmentFinished = null;

        // Example: if A has 5 minutes left and B has 20, the next project is A. The all-running
        // finish comes from B, and its start is the earlier of the two start times. With only one
        // design, the all-running values stay null.
        if (runningDesignsWithExpectedFinishTimes.Count > 0)
        {
            var running = runningDesignsWithExpectedFinishTimes[0];
            expectedNextTreatmentFinished = running.Treatment;
            nextProjectStartTime = running.StartTime;
            // The expected finish time is converted to local time for display.
            nextProjectFinishTime = running.ExpectedFinishTime?.ToLocalTime();

            if (_displayNextProjectEtaOnLoadScreen)
            {
                // give urgency, show the next result's hour-minute-second
                text = ConfigBase.Translation.StringFormat(
                    "AIDesign.AIDesignMonitoringView.DesignIsRunningWithNextResultEtaFormat", 
                    DurationDisplay.FormatExpectedClockTime(running.ExpectedFinishTime));
            }

            // The case id of the soonest-finishing treatment is formatted into the text. A null
            // treatment passes a null argument.
            nextProjectEtaText = ConfigBase.Translation.StringFormat("AIDesign.AIDesignMonitoringView.NextProjectEtaFormat", running.Treatment?.CaseId);

            if (runningDesignsWithExpectedFinishTimes.Count > 1)
            {
                var allRunning = runningDesignsWithExpectedFinishTimes[^1];
                allRunningProjectsEtaText = ConfigBase.Translation["AIDesign.AIDesignMonitoringView.AllRunningProjectsEtaFormat"];
                // Every StartTime here has a value because of the filter above, so Min returns the
                // earliest real start.
                allRunningStartTime = runningDesignsWithExpectedFinishTimes.Min(x => x.StartTime);
                allRunningFinishTime = allRunning.ExpectedFinishTime?.ToLocalTime();
            }
        }

        _expectedNextTreatmentFinished = expectedNextTreatmentFinished;
        // Uses the wider running set. Sources with no ETA sort last through TimeSpan.MaxValue.
        _runningTreatments = _statusSources
            .Where(x => StatusesSelectedAsAllRunning.Contains(x.Status))
            .OrderBy(x => DurationDisplay.RemainingUntil(x.ExpectedFinishTime) ?? TimeSpan.MaxValue)
            .Select(x => x.Treatment)
            .Where(x => x != null)
            .ToList();

        // Set raises PropertyChanged only for values that differ, so unchanged ETA values cause no
        // rebinding.
        Set<string>(nameof(DesignIsRunningText), ref _designIsRunningText, text);
        Set<string>(nameof(NextProjectEtaText), ref _nextProjectEtaText, nextProjectEtaText);
        Set<DateTime?>(nameof(NextProjectStartTime), ref _nextProjectStartTime, nextProjectStartTime);
        Set<DateTime?>(nameof(NextProjectFinishTime), ref _nextProjectFinishTime, nextProjectFinishTime);
        Set<string>(nameof(AllRunningProjectsEtaText), ref _allRunningProjectsEtaText, allRunningProjectsEtaText);
        Set<DateTime?>(nameof(AllRunningStartTime), ref _allRunningStartTime, allRunningStartTime);
        Set<DateTime?>(nameof(AllRunningFinishTime), ref _allRunningFinishTime, allRunningFinishTime);
    }

    private void UpdateEtaTextsOnUiThread()
    {
        // Falls back to a synchronous update when the call cannot be queued on a dispatcher.
        if (!DispatcherHelper.TryBeginInvokeOnUiDispatcher(UpdateEtaTexts, DispatcherPriority.Normal))
        {
            // there is no UI thread to respect, so this is perhaps a test context
            UpdateEtaTexts();
        }
    }

    /// <summary>
    /// The record gives value equality on Status and Count.
    /// </summary>
    public record AIDesignOperationStatusCount(AIDesignOperationStatus Status, int Count);
    public void Dispose()
    {
        // The flag is raised before unsubscribing, so a finish-time handler already in flight
        // returns early.
        _disposing = true;

        _statusSources.ForEach(x =>
        {
            x.StatusChanged -= OnSourceStatusChanged;
            x.ExpectedFinishTimeChanged -= OnSourceExpectedFinishTimeChanged;
        });

        // Disposed after unsubscribing. A racing Fire call then throws ObjectDisposedException,
        // which OnSourceStatusChanged catches.
        _debouncer.Dispose();
    }
}
