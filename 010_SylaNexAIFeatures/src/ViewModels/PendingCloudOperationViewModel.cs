/*
 * Presents a pending cloud operation for a treatment, passing its arguments to the base view model
 * and narrowing when it can be cancelled.
 */
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.DataAccess.Model.Treatment;
using GalaSoft.MvvmLight.Messaging;

namespace SylaNex.AIFeatures.ViewModels
{
    internal class PendingCloudOperationViewModel : CloudOperationViewModel
    {
        public PendingCloudOperationViewModel(Treatment treatment, ICloudOperation operation, ICloudOperationMonitor operationMonitor, IMessenger messenger) : base(treatment, operation, messenger, operationMonitor)
        {
        }

        /// <summary>
        /// Always reports None, whatever the wrapped operation's own status is.
        /// </summary>
        public CloudOperationStatus OperationStatus => CloudOperationStatus.None;

        protected override bool CanCancel()
        {
            // Cancelling also needs the base checks to pass, and is refused once the operation is
            // Starting or Running.
            return base.CanCancel()
                && Operation.Status != CloudOperationStatus.Running
                && Operation.Status != CloudOperationStatus.Starting;
        }
    }
}
