using System.Collections.Concurrent;
using System.Reflection;
using DentalConfig.Ioc;
using DentalConfig.Services;
using DentalConfig.Services.FileSystem;
using DentalHelperLib;
using DentalProcessors.Models.Interface.Nesting.Services;
using DentalProcessors.Models.Interface.Services;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DentalProcessors.ViewModels.Tests;

/// <summary>The container as the host builds it: the parts' bootstraps (models, view models, processor controls) and the
/// host's file, XML, object factory, nesting queue, processor info and licence services. Every other host interface a
/// registered class takes, or a view model asks the DependencyLocator for, gets a double that does nothing; the parts' own
/// interfaces (assemblies DentalProcessors.*) get none.</summary>
internal static class Host
{
    public class ServiceDouble : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args)
            => method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }

    private class ObjectFactory(IServiceProvider provider) : IObjectFactoryService
    {
        public object Create(Type type) => provider.GetService(type) ?? ActivatorUtilities.CreateInstance(provider, type);
    }

    // The DependencyLocator's view: the container, else a double for an interface.
    private class Locator(IServiceProvider inner) : IServiceProvider
    {
        private readonly ConcurrentDictionary<Type, object> _doubles = new();

        public object GetService(Type type)
            => inner.GetService(type) ?? (IsDoubled(type) ? _doubles.GetOrAdd(type, Double) : null);
    }

    private static bool IsDoubled(Type type) => type.IsInterface && !type.ContainsGenericParameters
        && !type.Assembly.GetName().Name.StartsWith("DentalProcessors.")
        && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>));

    // No double can be made for an interface whose members name WPF types (they cannot load here): null then.
    private static object Double(Type type)
    {
        try
        {
            return DispatchProxy.Create(type, typeof(ServiceDouble));
        }
        catch (FileNotFoundException)
        {
            return null;
        }
    }

    public static ServiceCollection Services()
    {
        var services = new ServiceCollection();
        new DentalProcessors.Models.Bootstrap.BootstrapModule().Bootstrap(services);
        new DentalProcessors.ViewModels.Bootstrap.BootstrapModule().Bootstrap(services);
        new DentalProcessorControls.Bootstrap.BootstrapModule().Bootstrap(services);
        services.AddSingleton<INestingEnqueueService, NestingEnqueueService>();
        services.AddSingleton<ISetProcessorInfoService, SetProcessorInfoService>();
        services.AddSingleton<ICheckLicenseService, CheckLicenseService>();
        services.AddSingleton<IFileSystemService, FileSystemService>();
        services.AddSingleton<IXmlSerializerService, XmlSerializerService>();
        services.AddSingleton<IObjectFactoryService>(provider => new ObjectFactory(provider));
        services.AddSingleton(DentalData.Config.ApplicationSettings.Provider);
        var registered = services.Select(d => d.ServiceType).ToHashSet();
        foreach (var type in services.Where(d => d.ImplementationType != null && !d.ImplementationType.IsGenericTypeDefinition)
                     .SelectMany(d => d.ImplementationType.GetConstructors().SelectMany(c => c.GetParameters()))
                     .Select(p => p.ParameterType).Where(t => IsDoubled(t) && !registered.Contains(t)).Distinct().ToList())
        {
            services.AddSingleton(type, _ => Double(type));
        }
        return services;
    }

    public static IServiceProvider Start()
    {
        var provider = new Locator(Services().BuildServiceProvider());
        DependencyLocator.ServiceProvider = provider;
        return provider;
    }
}
