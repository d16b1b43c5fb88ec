/*
 * Bindable view model for output generation: an async helper, a waiting message, running and
 * user-abort flags, and commands to start and abort generation. It also exposes visibility flags
 * for the support and start-generation blocks, and the generate button text.
 */
namespace DentalProcessorControls.ImplantPlanning
{
    using DentalHelperLib;
    using System.ComponentModel;
    using System.Windows.Input;

    public interface IInfoGenerationViewModel : INotifyPropertyChanged
    {
        AsyncAwaitHelper AsyncAwaitHelper { get; }
        string WaitingMessage { get; }
        bool IsOutputGenerationRunning { get; }
        bool HasUserAbortedOutputGeneration { get; }
        ICommand GenerateOutputCommand { get; }
        ICommand AbortOutputGenerationCommand { get; }
        bool IsSupportBlockVisible { get; }
        bool IsStartGenerationBlockVisible { get; }
        string GenerateButtonText { get; }
    }
}
