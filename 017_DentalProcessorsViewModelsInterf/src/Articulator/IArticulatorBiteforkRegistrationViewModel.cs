/*
 * Articulator bitefork registration: a command to open the mesh alignment tool and a preparation
 * hook.
 */
using System.Windows.Input;
using System.ComponentModel;

namespace DentalProcessors.ViewModels.Interface.Articulator;

public interface IArticulatorBiteforkRegistrationViewModel : INotifyPropertyChanged
{
    ICommand OpenAlignMeshesToolCommand { get; }
    void PrepareControlAction();
}
