/*
 * A filter option given by translation keys for its name and its description.
 */
using DentalConfig.ViewModels;
using System.ComponentModel;

namespace DentalProcessors.ViewModels.Interface.Selection;

public interface IFilterOptionViewModel : IViewModel, INotifyPropertyChanged
{
    string NameTranslationKey { get; }
    string DescriptionTranslationKey { get; }
}
