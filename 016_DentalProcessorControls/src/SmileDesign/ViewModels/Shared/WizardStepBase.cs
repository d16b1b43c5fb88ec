using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DentalProcessorControls.SmileDesign.Messaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace DentalProcessorControls.SmileDesign.ViewModels.Shared
{
    /// <summary>
    /// Base of a smile design wizard step. The wizard calls the lifecycle methods in the order
    /// BeforeActivate, Activate, AfterActivated, Deactivate, AfterDeactivated; each one announces
    /// itself with a step message under the step's MessageToken. Confirm and Skip ask the wizard
    /// for the next step, Cancel for the previous one.
    /// </summary>
    public abstract class WizardStepBase : ViewModelBase
    {
        /// <summary>
        /// The step name the lifecycle messages carry; set by the derived step.
        /// </summary>
        protected string _name;

        private bool _isActive;

        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The token the step's messages are sent with, which tells the wizards apart.
        /// </summary>
        public abstract object MessageToken { get; }

        /// <summary>
        /// True from Activate until Deactivate.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            private set => Set(ref _isActive, value, nameof(IsActive));
        }

        public virtual bool IsSkipEnabled => false;

        public virtual bool IsConfirmEnabled => true;

        /// <summary>
        /// Cancelled when the step is deactivated; a new one is made on the next activation.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource => _cancellationTokenSource;

        public CancellationToken CancellationToken => _cancellationTokenSource.Token;

        public virtual void BeforeActivate()
        {
            Messenger.Default.Send(new BeforeActivateStepMessage(_name), MessageToken);
        }

        public virtual Task Activate()
        {
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource = new CancellationTokenSource();
            }
            IsActive = true;
            Messenger.Default.Send(new ActivateStepMessage(_name), MessageToken);
            return Task.CompletedTask;
        }

        public virtual Task AfterActivated()
        {
            Messenger.Default.Send(new AfterActivatedStepMessage(_name), MessageToken);
            return Task.CompletedTask;
        }

        public virtual void Deactivate()
        {
            IsActive = false;
            _cancellationTokenSource.Cancel();
            Messenger.Default.Send(new DeactivateStepMessage(_name), MessageToken);
        }

        public virtual void AfterDeactivated()
        {
            Messenger.Default.Send(new AfterDeactivatedStepMessage(_name), MessageToken);
        }

        public virtual void Skip()
        {
            Messenger.Default.Send(new NextStepMessage(), MessageToken);
        }

        public virtual void Confirm()
        {
            Messenger.Default.Send(new NextStepMessage(), MessageToken);
        }

        public virtual void Cancel()
        {
            Messenger.Default.Send(new PreviousStepMessage(), MessageToken);
        }

        public override void Cleanup()
        {
            _cancellationTokenSource.Cancel();
            base.Cleanup();
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs; true when it changed.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetValue(ref field, value, propertyName);
        }
    }
}
