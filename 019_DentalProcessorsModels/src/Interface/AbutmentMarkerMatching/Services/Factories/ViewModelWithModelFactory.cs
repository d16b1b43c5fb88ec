using DentalConfig.Services;
using DentalConfig.TypeExtensions;
using DentalConfig.ViewModels;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;

/// <inheritdoc/>
public class ViewModelWithModelFactory : IViewModelWithModelFactoryService
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ViewModelWithModelFactory"/> class.
    /// </summary>
    /// <param name="objectFactoryService">The object factory service.</param>
    public ViewModelWithModelFactory(IObjectFactoryService objectFactoryService)
        => ObjectFactoryService = objectFactoryService;

    /// <summary>The object factory service for dependency injection.</summary>
    internal IObjectFactoryService ObjectFactoryService {get;}

    /// <inheritdoc/>
    public T CreateViewModel<T>(object model) where T : class, IViewModelWithModel
    {
        // The object factory builds the instance so its constructor dependencies get resolved.
        // Load runs before the view model is returned, so callers never see one without its model.
        T viewModel = ObjectFactoryService.Create(typeof(T)).As<T>();
        viewModel.Load(model);

        return viewModel;
    }
}
