using System.Reflection;
using DentalConfig.Services;
using DentalConfig.Services.FileSystem;
using DentalProcessors.Models.Bootstrap;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DentalProcessors.Models.Tests;

/// <summary>The services of the bootstrap as the host builds them: its own file and XML services, and for every other
/// host service it does not register a double that does nothing.</summary>
internal static class Host
{
    /// <summary>
    /// Answers every call with a default: zero for value types, null for reference types and void.
    /// </summary>
    public class HostServiceDouble : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args)
            => method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }

    public static ServiceCollection Services()
    {
        var services = new ServiceCollection();
        new BootstrapModule().Bootstrap(services);
        services.AddSingleton<IFileSystemService, FileSystemService>();
        services.AddSingleton<IXmlSerializerService, XmlSerializerService>();
        var registered = services.Select(d => d.ServiceType).ToHashSet();
        // Each parameter of a registered implementation's constructor that nothing registers gets
        // a double. Single throws for a type with more than one constructor; instance and factory
        // registrations have no implementation type and are skipped.
        foreach (var hostType in services.Where(d => d.ImplementationType != null)
                     .SelectMany(d => d.ImplementationType.GetConstructors().Single().GetParameters())
                     .Select(p => p.ParameterType).Where(t => !registered.Contains(t)).Distinct().ToList())
        {
            // Interfaces get a proxy; classes are created through their parameterless constructor.
            services.AddSingleton(hostType, hostType.IsInterface ? DispatchProxy.Create(hostType, typeof(HostServiceDouble)) : Activator.CreateInstance(hostType));
        }
        return services;
    }

    /// <summary>
    /// A new provider on every call, so singletons are not shared between calls.
    /// </summary>
    public static T Get<T>() => Services().BuildServiceProvider().GetRequiredService<T>();

    public static string TempDir()
    {
        // A unique directory per call; it is not deleted afterwards.
        var dir = Path.Combine(Path.GetTempPath(), "dpm-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
