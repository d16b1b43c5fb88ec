// Stand-in for the CAD host's asynchronous command helper (DentalGUIHelper.RelayCommandAsync).
using System.Windows.Input;

namespace DentalGUIHelper
{
    public class RelayCommandAsync : ICommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Func<object, bool> _canExecute;
        private readonly bool _allowConcurrentExecution;
        private bool _isExecuting;

        public RelayCommandAsync(Func<object, Task> execute, Func<object, bool> canExecute = null, bool allowConcurrentExecution = true)
        {
            _execute = execute;
            _canExecute = canExecute;
            _allowConcurrentExecution = allowConcurrentExecution;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => (_allowConcurrentExecution || !_isExecuting) && (_canExecute == null || _canExecute(parameter));

        public async void Execute(object parameter)
        {
            _isExecuting = true;
            RaiseCanExecuteChanged();
            try
            {
                await _execute(parameter);
            }
            finally
            {
                _isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
