/*
 * Drives the view for an operation that can still be submitted or is starting. Its submit command
 * is enabled only when a local busy flag is clear, the base class is not cancelling, and an
 * eligibility check over the treatment, operation, monitor and unsaved-changes provider passes.
 * Unsaved-changes events, status and execution-phase changes, activation, and the start and end of
 * a submit all go through one refresh of the command and the tooltip. OnDispose removes the
 * subscription made in the constructor.
 */
using System;
using System.Threading.Tasks;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.DataAccess.Model.Treatment;
using DentalConfig;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// Represents the visible state of a started cloud operation.
/// </summary>
internal class StartCloudOperationViewModel : CloudOperationViewModel, IActivateAware
{
    private readonly ICloudOperationMonitor _operationMonitor;
    private readonly ICloudOperationSubmitter _operationSubmitter;
    private readonly ITreatmentUnsavedChangesProvider _treatmentUnsavedChangesProvider;
    private bool _isBusy;

    public StartCloudOperationViewModel(
        Treatment treatment,
        ICloudOperation operation,
        ICloudOperationMonitor operationMonitor,
        IMessenger messenger,
        ICloudOperationSubmitter operationSubmitter,
        ITreatmentUnsavedChangesProvider treatmentUnsavedChangesProvider)
        : base(treatment, operation, messenger, operationMonitor)
    {
        _operationMonitor = operationMonitor;
        _operationSubmitter = operationSubmitter;
        _treatmentUnsavedChangesProvider = treatmentUnsavedChangesProvider;
        // Detached in OnDispose; while attached, the provider's delegate holds a reference to this
        // instance and keeps refreshing it.
        _treatmentUnsavedChangesProvider.UnsavedChangesChanged += RaiseCommandsChanged;
        // The async void lambda has no caller to receive exceptions, so SubmitTreatmentAsync
        // catches them itself.
        SubmitTreatmentCommand = new RelayCommand(async void () => await SubmitTreatmentAsync(), CanSubmit);

        // A submitted operation can complete in the initial read before the view is detected as loaded.
        if (operation.Status == CloudOperationStatus.Completed)
        {
            AIDesignPreview = new AIDesignPreviewViewModel(operation, treatment, NotificationsFacility.Instance);
        }
    }

    /// <summary>
    /// Gets the command that submits the current treatment for processing.
    /// </summary>
    public RelayCommand SubmitTreatmentCommand { get; }

    /// <summary>
    /// Gets the tooltip displayed for the submit command.
    /// </summary>
    public string SubmitTooltip
    {
        get
        {
            // Null when nothing is unsaved; otherwise the translated text about unsaved changes.
            if (!_treatmentUnsavedChangesProvider.HasUnsavedChanges()) return null;
            return ConfigBase.Translation["AIDesign.StartCloudOperationView.SubmitUnsavedChangesToolTip"];
        }
    }

    /// <summary>
    /// Gets whether the application allows replacing an existing operation with submit.
    /// </summary>
    public required bool AllowOperationRestarts { get; init; }

    /// <summary>Gets completed design previews; available only when the operation completed before detecting the view as loaded.</summary>
    public AIDesignPreviewViewModel AIDesignPreview { get; }

    /// <summary>Gets whether starting the design can be canceled.</summary>
    public bool IsCancelable => CancelCommand.CanExecute(null);

    /// <inheritdoc />
    public void OnActivate()
    {
        AIDesignPreview?.LoadPreviews();
        RaiseCommandsChanged();
    }

    /// <inheritdoc />
    public override void OnDispose()
    {
        base.OnDispose();
        AIDesignPreview?.Dispose();
        _treatmentUnsavedChangesProvider.UnsavedChangesChanged -= RaiseCommandsChanged;
    }

    private async Task SubmitTreatmentAsync()
    {
        // Disabling the command before the first await means a second click cannot start a
        // parallel submit.
        _isBusy = true;
        RaiseCommandsChanged();

        try
        {
            // The confirmation callback ignores its two arguments and returns true only when the
            // insufficient-funds prompt is answered Yes. ConfigureAwait(true) resumes on the
            // captured context, so the later change notifications are raised there.
            await _operationSubmitter
                .SubmitAsync(Treatment, Operation,
                    promptForConfirmation: (_, _) =>
                        NotificationsFacility.Instance.PromptForConfirmationOnInsufficientFunds() is System.Windows.MessageBoxResult.Yes)
                .ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // Failures are reported here and not rethrown, because nothing awaits the command's
            // lambda.
            ErrorReporting.HandleException(ex);
        }
        finally
        {
            // Runs after success and failure alike, so CanSubmit is evaluated again after every
            // attempt.
            _isBusy = false;
            RaiseCommandsChanged();
        }
    }

    private bool CanSubmit()
    {
        return !_isBusy
            && !IsCancelling
            && CloudOperationSubmissionEligibility.CanSubmit(
                Treatment,
                Operation,
                _operationMonitor,
                _treatmentUnsavedChangesProvider,
                AllowOperationRestarts);
    }

    protected override void OnOperationStatusChanged()
    {
        RaiseCommandsChanged();
    }

    protected override void OnOperationExecutionPhaseChanged()
    {
        RaiseCommandsChanged();
    }

    protected override void RaiseCancelCommandChanged()
    {
        base.RaiseCancelCommandChanged();
        // IsCancelable is derived from CancelCommand, so it needs its own notification whenever
        // the cancel state is re-raised.
        RaisePropertyChanged(() => IsCancelable);
    }

    private void RaiseCommandsChanged()
    {
        SubmitTreatmentCommand.RaiseCanExecuteChanged();
        RaisePropertyChanged(() => SubmitTooltip);
    }

    /// <summary>
    /// Cancelling is offered only while the operation is Starting.
    /// </summary>
    protected override bool CanCancel() => base.CanCancel() && OperationStatus is CloudOperationStatus.Starting;

    protected override void OnOperationProgress(CloudOperationProgress progress)
    {
        // Progress reaches the base only while Starting; in any other status the base receives
        // null.
        base.OnOperationProgress(
            OperationStatus == CloudOperationStatus.Starting ? progress : null);
    }
}
