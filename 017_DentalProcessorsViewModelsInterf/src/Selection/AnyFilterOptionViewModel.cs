/*
 * The "Any" filter option: name key "Any", an empty description key and no-op Load and Unload,
 * since it wraps no model.
 */
using DentalConfig.ViewModels;
using DentalConfig.ComponentModel;


namespace DentalProcessors.ViewModels.Interface.Selection;

public class AnyFilterOptionViewModel : NotifyPropertyChangedBase, IFilterOptionViewModel
{
    public string NameTranslationKey { get; set; } = "Any";
    public string DescriptionTranslationKey { get; set; } = string.Empty;

    /// <summary>
    /// Does nothing, so the keys stay as set whatever model is passed.
    /// </summary>
    public void Load(object model)
    {
       
    }

    public void Unload()
    {
    
    }
}
