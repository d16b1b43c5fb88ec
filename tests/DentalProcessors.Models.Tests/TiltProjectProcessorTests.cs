using System.Reflection;
using DentalConfig.Ioc;
using DentalHelperLib.Service;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using AppSettings = DentalData.Config.ApplicationSettings;

namespace DentalProcessors.Models.Tests;

public class TiltProjectProcessorTests
{
    // The processor takes its services from the host's locator: the bootstrap's, a licence check that refuses and
    // the host's resave service.
    private static TiltProjectProcessor Create()
    {
        var services = Host.Services();
        services.TryAddSingleton(DispatchProxy.Create<ICheckLicenseService, Host.HostServiceDouble>());
        services.TryAddSingleton<IResaveScandataService, ResaveScandataService>();
        DependencyLocator.ServiceProvider = services.BuildServiceProvider();
        return (TiltProjectProcessor)Host.Get<IDentalProcessorFactoryService>().CreateProcessor<ITiltProjectProcessor>();
    }

    // A jaw that requires tilt project, with a positive priority from the base, gets the forced high priority.
    [Fact]
    public void ABasePriorityOnAJawRequiringTiltProjectGivesTheForcedHighPriority()
    {
        AppSettings.Provider = new ApplicationSettingsProviderCAD { TiltProjectForcedHighPriority = 100 };
        try
        {
            var jaw = new Jaw { TiltProjectRequired = true };
            var tooth = new Tooth(36);
            jaw.AddTooth(tooth);
            var processor = Create();
            processor.HighPriority = 50;
            var priority = 5;

            Assert.Equal(new[] { tooth }, processor.GetApplicableTeeth(new List<Tooth> { tooth }, ref priority));
            Assert.Equal(100, priority);
        }
        finally
        {
            AppSettings.Provider = new ApplicationSettingsProviderCAD();
            DependencyLocator.ServiceProvider = null;
        }
    }
}
