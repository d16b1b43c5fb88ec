/*
 * Runs an output-generation flow for a UI, stepping through the values of an enum and showing a
 * translated waiting message for each step. The view model also exposes visibility flags for the
 * start, support and success blocks. StartOutputGeneration sets the running flags, resets to the
 * state mapped to progress 0, advances one step and then awaits the supplied delegate; its finally
 * block clears the running flag and resets the state. SwitchState can be called between steps to
 * move to the next enum value and report progress to the helper's watchdog. Aborting marks the
 * user abort and asks the AsyncAwaitHelper to cancel, handing it a task that completes when the
 * running flag next changes.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalHelperLib;

namespace DentalProcessorControls.ImplantPlanning;

public class InfoGenerationViewModel<T> : NotifyPropertyChangedBase, IInfoGenerationViewModel
    where T : struct, Enum
{
    #region Fields

    private readonly string                      _infoGenerationStateKeyword;
    /// <summary>
    /// Maps each state to the progress value reported to the watchdog when leaving that state; the
    /// key whose value is 0 becomes the reset state.
    /// </summary>
    private readonly ImmutableDictionary<T, int> _infoGenerationStateToProgress;

    private readonly Func<Task> _startOutputGeneration;

    private readonly T _firstState;

    /// <summary>
    /// Completed and replaced on every set of IsOutputGenerationRunning, so a task taken from it
    /// finishes at the next change of the running flag.
    /// </summary>
    private TaskCompletionSource _outputRunningCompletionSource = new ();

    #endregion

    #region Properties

    public AsyncAwaitHelper AsyncAwaitHelper { get; }

    public T InfoGenerationState
    {
        get;
        private set
        {
            field = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(WaitingMessage));
        }
    }

    public string WaitingMessage
    {
        get
        {
            if (HasUserAbortedOutputGeneration)
                return ConfigBase.Translation[_infoGenerationStateKeyword + ".Aborting"];
            // With keyword "X" and state Loading the key is "X.Loading"; a lookup that returns the
            // key unchanged counts as untranslated and yields an empty message.
            var enumKey = $"{_infoGenerationStateKeyword}.{InfoGenerationState}";
            var text    = ConfigBase.Translation[enumKey];
            return text == enumKey ? string.Empty : text;
        }
    }

    public bool IsOutputGenerationRunning
    {
        get;
        private set
        {
            field = value;
            // Completing before replacing releases any cancellation that is waiting for generation
            // to stop.
            _outputRunningCompletionSource.SetResult();
            _outputRunningCompletionSource = new TaskCompletionSource();
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsSupportBlockVisible));
            OnPropertyChanged(nameof(IsOutputGenerationRunning));
            OnPropertyChanged(nameof(IsStartGenerationBlockVisible));
            OnPropertyChanged(nameof(IsSuccessContainerVisible));
        }
    }

    public bool HasUserAbortedOutputGeneration
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(WaitingMessage));
            OnPropertyChanged(nameof(IsSupportBlockVisible));
            OnPropertyChanged(nameof(IsSuccessContainerVisible));
        }
    }

    public bool SavingDataSuccessful
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsSupportBlockVisible));
            OnPropertyChanged(nameof(IsStartGenerationBlockVisible));
            OnPropertyChanged(nameof(IsSuccessContainerVisible));
        }
    }

    private bool OutputGenerationWasStartedAtLeastOnce
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsSupportBlockVisible));
        }
    }

    /// <summary>
    /// Shown only after at least one run that ended neither successfully nor by abort.
    /// </summary>
    public bool IsSupportBlockVisible =>
        !IsOutputGenerationRunning
     && !SavingDataSuccessful
     && !HasUserAbortedOutputGeneration
     && OutputGenerationWasStartedAtLeastOnce;

    public bool IsStartGenerationBlockVisible => !IsOutputGenerationRunning && !SavingDataSuccessful;
    public bool IsSuccessContainerVisible => !HasUserAbortedOutputGeneration && !IsOutputGenerationRunning && SavingDataSuccessful;

    public string GenerateButtonText
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Created lazily on first access and then reused.
    /// </summary>
    public ICommand GenerateOutputCommand =>
        field ??= new DentalGUIHelper.RelayCommand(
                                                   async o => await StartOutputGeneration()
                                                  );
    public ICommand AbortOutputGenerationCommand =>
        field ??= new DentalGUIHelper.RelayCommand(_ => AbortOutputGeneration());

    #endregion

    #region Constructors

    public InfoGenerationViewModel(
        AsyncAwaitHelper                       asyncAwaitHelper,
        string                                 infoGenerationStateKeyword,
        ImmutableDictionary<T, int>            infoGenerationStateToProgress,
        Func<Task>                             startOutputGeneration)
    {
        Trace.Assert(infoGenerationStateToProgress.Count > 0, "infoGenerationStateToProgress should not be empty");
        AsyncAwaitHelper            = asyncAwaitHelper;
        _infoGenerationStateKeyword = infoGenerationStateKeyword;
        _infoGenerationStateToProgress = infoGenerationStateToProgress;
        _startOutputGeneration         = startOutputGeneration;
        // First throws if no state maps to 0, so the map must contain one.
        _firstState                    = infoGenerationStateToProgress.Where(kv => kv.Value == 0).First().Key;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Does nothing when no generation is running; otherwise it forwards canceledByReject and waits
    /// on the running-flag task.
    /// </summary>
    public async Task AbortOutputGeneration(bool canceledByReject = false)
    {
        if (!IsOutputGenerationRunning)
            return;
        HasUserAbortedOutputGeneration = true;
        if (AsyncAwaitHelper is not null)
            await AsyncAwaitHelper.cancelWaitAsync(
                                                   true,
                                                   canceledByReject,
                                                   false,
                                                   [new AsyncAwaitHelper.ExternalTaskInfo(_outputRunningCompletionSource.Task)]
                                                  );
    }

    /// <summary>
    /// Used when the delegate has not started, so no cancel is requested; clearing the running flag
    /// still completes the pending task.
    /// </summary>
    public void AbortNotStartedOutputGeneration()
    {
        if (!IsOutputGenerationRunning)
            return;
        HasUserAbortedOutputGeneration = true;
        IsOutputGenerationRunning      = false;
    }

    public void SwitchState()
    {
        // Enum.GetValues returns values ordered by their underlying number. With A=0, B=1 and C=2,
        // being in A moves to B and reports map[A]; in C the method returns without any change.
        var stateList  = Enum.GetValues<T>().ToList();
        var nextNumber = stateList.IndexOf(InfoGenerationState) + 1;
        if (nextNumber == stateList.Count)
            return;
        if (AsyncAwaitHelper?.WatchDog is { } watchDog)
            watchDog.ProgressMainStep = _infoGenerationStateToProgress[InfoGenerationState];
        InfoGenerationState = stateList[nextNumber];
    }

    public async Task StartOutputGeneration()
    {
        // Marks the helper as running for the whole method, including the finally block.
        using var runningScope = AsyncAwaitHelper.CreateTemporarySetRunning();

        try
        {
            OutputGenerationWasStartedAtLeastOnce = true;
            IsOutputGenerationRunning             = true;
            HasUserAbortedOutputGeneration        = false;
            if (AsyncAwaitHelper?.WatchDog is { } watchDog)
                watchDog.MainStepCount = 100;
            InfoGenerationState = _firstState;
            // Leaves the reset state at once, so the first message shown belongs to the next enum
            // value.
            SwitchState();
            await _startOutputGeneration();
        }
        catch (UserBreakException)
        {
        }
        finally
        {
            // Runs on success, user break or any other exception, so the UI always leaves the
            // running view.
            IsOutputGenerationRunning = false;
            InfoGenerationState       = _firstState;
        }
    }

    /// <summary>
    /// An async void wrapper lets the relay command call the awaitable abort; a UserBreakException
    /// raised by the cancellation is swallowed.
    /// </summary>
    private async void AbortOutputGeneration()
    {
        try
        {
            await AbortOutputGeneration(false);
        }
        catch (UserBreakException) { }
    }

    #endregion
}
