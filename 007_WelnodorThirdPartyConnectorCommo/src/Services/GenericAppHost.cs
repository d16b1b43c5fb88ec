using System.Windows;
using Microsoft.Extensions.Hosting;

namespace Welnodor.ThirdPartyConnector.Common.Services;

/// <summary>
/// A host class for a WPF app.
/// </summary>
public class GenericAppHost : IHostedService
{
    private readonly Application _application;
    private readonly IHostApplicationLifetime _lifetime;

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="application"></param>
    /// <param name="lifetime"></param>
    public GenericAppHost(Application application, IHostApplicationLifetime lifetime)
    {
        _application = application;
        _lifetime = lifetime;
    }

    /// <inheritdoc />
    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Registered before Run so that once the host has stopped, the process exits with the
        // current Environment.ExitCode.
        _lifetime.ApplicationStopped.Register(() => Environment.Exit(Environment.ExitCode));
        // Run blocks until the WPF app closes. StartAsync returns only after that, and then stops
        // the host.
        _application.Run();
        _lifetime.StopApplication();

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
