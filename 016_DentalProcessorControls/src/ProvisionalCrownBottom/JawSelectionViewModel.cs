/*
 * Holds two bindable flags that say which jaw is selected, each stored through SetProperty.
 */
using DentalHelperLib;

namespace DentalProcessorControls.ProvisionalCrownBottom;

internal class JawSelectionViewModel : ViewModel
{
    /// <summary>
    /// The lower jaw starts selected. Neither setter clears the other flag.
    /// </summary>
    private bool _isLowerSelected = true;

    private bool _isUpperSelected;

    public bool IsLowerSelected
    {
        get => _isLowerSelected;
        set => SetProperty(ref _isLowerSelected, value);
    }

    public bool IsUpperSelected
    {
        get => _isUpperSelected;
        set => SetProperty(ref _isUpperSelected, value);
    }
}
