using DentalConfig.Bootstrap;
using DentalProcessorControls.PrinterPresets;
using DentalProcessorControls.Services;
using DentalProcessors.Models.Interface.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DentalProcessorControls.Bootstrap
{
    /// <summary>
    /// The part's registrations into the host container: the rotation widget helpers that the marker matching view model
    /// (part 015) asks for, and the printer preset tab's view model that the surgical guide attachments control asks for.
    /// </summary>
    public class BootstrapModule : IBootstrapModule
    {
        public void Bootstrap(IServiceCollection serviceRegistry)
        {
            _ = serviceRegistry.AddSingleton<ILibraryPartRotationHelperFactoryService, LibraryPartRotationHelperFactoryService>();
            _ = serviceRegistry.AddTransient<PrinterPresetViewModel>();
        }
    }
}
