/*
 * Declares a generic factory that creates a view model of a requested reference type implementing
 * IViewModelWithModel from an untyped model object.
 */
using DentalConfig.ViewModels;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories
{
    public interface IViewModelWithModelFactoryService
    {
        TViewModel CreateViewModel<TViewModel>(object model) where TViewModel : class, IViewModelWithModel;
    }
}
