/*
 * Bindable view model state exposing a settable jaw to adapt, plus read-only change and
 * initialization flags.
 */
namespace DentalProcessorControls
{
    using System.ComponentModel;

    public interface IArticulatorResimulateViewModel : INotifyPropertyChanged
    {
        bool JawToAdaptUpperElseLower { get; set; }
        bool SomethingChanged { get; }
        bool ProcessorInitialized { get; }
    }
}
