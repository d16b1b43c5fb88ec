using System.ComponentModel;
using System.Runtime.CompilerServices;
using DentalData.PrinterPresetXML;
using DentalHelperLib;

namespace DentalProcessorControls.PrinterPresets;

/// <summary>
/// View model of the printer preset tab: shows the presets of the printer preset library and its selected preset.
/// Load finds the presets and follows the library's changes until Unload.
/// </summary>
public class PrinterPresetViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    public PrinterPresetLibrary PrinterPresetLibrary => PrinterPresetLibrary.SingleInstance;

    public bool IsActive => PrinterPresetLibrary.IsActive;

    public PrinterPreset SelectedPrinterPreset => PrinterPresetLibrary.SelectedPrinterPreset;

    public void Load()
    {
        PrinterPresetLibrary.PropertyChanged -= PrinterPresetLibrary_PropertyChanged;
        PrinterPresetLibrary.PropertyChanged += PrinterPresetLibrary_PropertyChanged;
        PrinterPresetLibrary.FindPresets();
    }

    public void Unload()
    {
        PrinterPresetLibrary.PropertyChanged -= PrinterPresetLibrary_PropertyChanged;
    }

    private void PrinterPresetLibrary_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(e.PropertyName);
    }

    private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
