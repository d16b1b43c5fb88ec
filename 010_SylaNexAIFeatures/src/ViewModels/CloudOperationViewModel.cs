/*
 * Presents one cloud operation of a treatment to the UI by turning the operation's StatusChanged
 * and Progress events, and messenger notifications about its monitoring, into property-change
 * notifications and refreshes of the cancel command's enabled state. Subclasses react through the
 * virtual hooks called from those handlers. Cancelling goes through the operation monitor, and
 * IsCancelling disables the command while the request runs. OnDispose detaches the handlers and
 * the messenger registration made in the constructor.
 */
#nullable enable

using System;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.Utils;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.Messaging;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace SylaNex.AIFeatures.ViewModels
{
    internal class CloudOperationViewModel : ViewModelBase, IDisposeAware
    {
        private readonly IMessenger _messenger;
        private readonly ICloudOperationMonitor _operationMonitor;

        public CloudOperationViewModel(Treatment treatment, ICloudOperation operation,
            IMessenger messenger, ICloudOperationMonitor operationMonitor)
        {
            Treatment = treatment;

            Operation = operation;
            Operation.StatusChanged += OnOperationStatusChanged;
            Operation.Progress += OnOperationProgress;

            _messenger = messenger;
            _messenger.Register<OperationMonitoringChangeNotification>(this, OnOperationMonitoringChangeNotification);

            _operationMonitor = operationMonitor;
            // CanCancel is only re-read when RaiseCanExecuteChanged is called, so every change to
            // IsCancelling or the status is followed by RaiseCancelCommandChanged.
            CancelCommand = new RelayCommand(async () => await Cancel(), CanCancel);
        }

        protected Treatment Treatment { get; }

        public ICloudOperation Operation { get; }
        public CloudOperationStatus OperationStatus => Operation.Status;

        /// <summary>
        /// Holds the latest progress report and stays at its default until the first Progress event
        /// arrives.
        /// </summary>
        public CloudOperationProgress OperationProgress { get; private set; }

        public RelayCommand CancelCommand { get; }
        protected bool IsCancelling { get; private set; }

        #region IDisposeAware

        /// <summary>
        /// An override that skips the base call leaves this instance attached to the operation's
        /// events.
        /// </summary>
        public virtual void OnDispose()
        {
            Operation.StatusChanged -= OnOperationStatusChanged;
            Operation.Progress -= OnOperationProgress;
            _messenger.Unregister(this);
        }

        #endregion

        protected virtual void OnOperationProgress(CloudOperationProgress progress)
        {
            OperationProgress = progress;
            RaisePropertyChanged(() => OperationProgress);
        }

        protected virtual void OnOperationStatusChanged()
        {
        }

        protected virtual void OnOperationExecutionPhaseChanged()
        {
        }

        //event handlers:

        private void OnOperationStatusChanged(object? sender, EventArgs args)
        {
            // OperationStatus is computed from Operation.Status and has no setter, so bindings
            // learn of a change only through this notification.
            RaisePropertyChanged(() => OperationStatus);
            RaiseCancelCommandChanged();
            OnOperationStatusChanged();
        }

        private void OnOperationProgress(object? sender, ProgressEventArgs args)
        {
            OnOperationProgress(args.Progress);
        }

        private void OnOperationMonitoringChangeNotification(OperationMonitoringChangeNotification message)
        {
            // Every registered view model receives each notification, so both the operation id and
            // the treatment's record id must match before this one reacts.
            if (message.OperationId == Operation.Id && message.TreatmentId == Treatment.RecordId)
            {
                RaiseCancelCommandChanged();
                OnOperationExecutionPhaseChanged();
            }
        }

        private async Task Cancel()
        {
            // Set before the await so that CanCancel returns false and a second click while the
            // request is in flight cannot start another cancel.
            IsCancelling = true;

            RaiseCancelCommandChanged();
            OnOperationExecutionPhaseChanged();
            try
            {
                await _operationMonitor.TryCancelOperation(Treatment.AsAITreatment(), Operation,
                    showCancelNotification: true, CancellationToken.None);
            }
            catch (Exception e)
            {
                ErrorReporting.AddSessionEvent(
                    $"{nameof(CloudOperationViewModel)}.{nameof(Cancel)} failed for OperationId={Operation.Id}: {e}");

                // Cancellation-type failures and ObjectDisposedException are only logged as
                // session events, while any other exception is also passed to HandleException.
                if (!AIFeaturesHelpers.IsOperationCancelledExceptionOrSimilarCause(e)
                    && e.FindInnerExceptionOfType<ObjectDisposedException>() == null)
                {
                    ErrorReporting.HandleException(e, true);
                }
            }
            finally
            {
                // Runs on success and on failure, so the command always becomes usable again.
                IsCancelling = false;
                RaiseCancelCommandChanged();
                OnOperationExecutionPhaseChanged();
            }
        }

        protected virtual bool CanCancel() => !IsCancelling;

        protected virtual void RaiseCancelCommandChanged() => CancelCommand.RaiseCanExecuteChanged();
    }
}
