// Stand-in for the CAD host's DentalConfig.Ioc.DependencyLocator, the static access to the host's service container.
namespace DentalConfig.Ioc;

public static class DependencyLocator
{
    public static IServiceProvider ServiceProvider { get; set; }

    public static T GetDependency<T>() => ServiceProvider is null ? default : (T)ServiceProvider.GetService(typeof(T));
}
