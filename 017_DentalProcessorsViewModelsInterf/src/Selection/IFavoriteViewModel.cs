/*
 * Favorite flag for a view model, settable and with change notification.
 */
using System.ComponentModel;
using DentalConfig.ViewModels;
using DentalConfig.ComponentModel;

namespace DentalProcessors.ViewModels.Interface.Selection;

public interface IFavoriteViewModel : IViewModel, INotifyPropertyChanged
{
    bool IsFavorite { get; set; }
}
