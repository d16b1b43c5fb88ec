/*
 * Lets a feature bar cancel a treatment eligibility check by cancelling a token source that the
 * caller supplies, and records whether the user or disposal cancelled it. Close and Cancel share
 * one command.
 */
using System.Threading;
using GalaSoft.MvvmLight.Command;

namespace SylaNex.AIFeatures.ViewModels;

internal class CheckTreatmentEligibilityViewModel : IDisposeAware, IAIFeatureBarViewModel
{
    private readonly CancellationTokenSource _cancellation;

    public CheckTreatmentEligibilityViewModel(CancellationTokenSource cancellation)
    {
        _cancellation = cancellation;
        CancelCommand = new RelayCommand(Cancel, CanCancel);
    }

    public RelayCommand CancelCommand { get; }
    public bool HasCancelledExplicitely { get; private set; }
    public bool HasCancelledOnDisposal { get; private set; }

    public RelayCommand CloseCommand => CancelCommand;

    /// <summary>
    /// Cancels only if nothing has cancelled yet, so after an explicit cancel
    /// HasCancelledOnDisposal stays false.
    /// </summary>
    public void OnDispose()
    {
        if (!_cancellation.IsCancellationRequested)
        {
            _cancellation.Cancel();
            HasCancelledOnDisposal = true;
        }
    }

    private void Cancel()
    {
        _cancellation.Cancel();
        HasCancelledExplicitely = true;
        // Disables the command at once, since CanCancel is now false.
        CancelCommand.RaiseCanExecuteChanged();
    }

    private bool CanCancel() => !_cancellation.IsCancellationRequested;
}
