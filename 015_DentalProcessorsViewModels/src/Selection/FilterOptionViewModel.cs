/*
 * Wraps a TranslationModel<T> so a filter list can show a translated name and tooltip and return
 * the option value behind them.
 */
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface.Selection;
using DentalHelperLib;

namespace DentalProcessors.ViewModels.Selection
{
  public class FilterOptionViewModel<TFilterOption> : ViewModelWithModel<TranslationModel<TFilterOption>>, IFilterOptionViewModel
  {
    public string NameTranslationKey => ModelInternal.TranslationKey;
    /// <summary>
    /// Derived by suffix, e.g. "Size" gives "Size.Tooltip".
    /// </summary>
    public string DescriptionTranslationKey => NameTranslationKey + ".Tooltip";

    public TFilterOption SelectedOption => ModelInternal.Value;
  }
}
