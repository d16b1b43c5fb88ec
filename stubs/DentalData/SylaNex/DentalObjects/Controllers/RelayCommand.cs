// Stand-in for the CAD host's command with a parameter (SylaNex.DentalObjects.Controllers.RelayCommand).
using System.Windows.Input;

namespace SylaNex.DentalObjects.Controllers
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute) => _execute = execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
