/*
 * Chip view model that shows a full-text connection filter's search string wrapped in double
 * quotes, so abc shows as "abc", and it reports that it can always be disabled. ResetSearchString
 * sets the string to empty, and the SearchString subscription then raises DisplayInformation.
 */
using DentalConfig.ComponentModel;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.ViewModels.Interface.Selection;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching;

public class FullTextConnectionFilterChipViewModel : ViewModelWithModel<FullTextConnectionFilterModel>, IChipViewModel
{
    public string DisplayInformation => "\"" + base.ModelInternal.SearchString + "\"";

    public bool CanBeDisabled => true;

    public void ResetSearchString()
    {
        base.ModelInternal.Set((FullTextConnectionFilterModel model) => model.SearchString, string.Empty);
    }

    protected override void OnModelLoaded()
    {
        base.ModelInternal.RegisterOnPropertyChanged(this, delegate
        {
            RaisePropertyChanged("DisplayInformation");
        }, "SearchString");
    }

    protected override void OnModelUnloaded(FullTextConnectionFilterModel oldModel)
    {
        base.ModelInternal.UnRegisterPropertyChanged(this);
    }
}
