using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using DentalConfig.Utils.Threading.Tasks;
using log4net;

namespace Welnodor.ThirdPartyConnector.Common.Wcf;

/// <summary>
/// Reads and writes connector JSON files guarded by a named auto-reset event that every instance
/// created with the same Guid shares.
/// </summary>
public abstract class ConnectorStorageBase : IConnectorStorage
{
    /// <summary>
    /// Creates a new instance of the <see cref="ConnectorStorageBase" /> class.
    /// </summary>
    /// <param name="fileLockHandle">
    /// The name of the file lock handle used to synchronize access to the connector configuration files.
    /// The name has to be the same across related services (additional running instances of connector services).
    /// </param>
    public ConnectorStorageBase(Guid fileLockHandle)
    {
        FileLockHandleName = fileLockHandle;

        // Created signaled, so the first waiter passes and resets it, and Set releases the next
        // one. Lazy so the handle is opened only on first file access.
        _fileLockHandle = new Lazy<EventWaitHandle>(() => new EventWaitHandle(
                true,
                EventResetMode.AutoReset,
                FileLockHandleName.ToString()),
            LazyThreadSafetyMode.ExecutionAndPublication);
    }

    private Guid FileLockHandleName { get; }
    protected string ServiceInfoDir { get; set; }
    private readonly Lazy<EventWaitHandle> _fileLockHandle;
    private EventWaitHandle FileLockHandle => _fileLockHandle.Value;

    public abstract Task WriteLocalConnectorInfoAsync(
        ThirdPartyConnectorInfo serviceInfo,
        string directory = null,
        ILog log = null);

    public abstract Task WriteLocalConnectorConfigAsync(
        ThirdPartyConnectorConfig config,
        string directory = null,
        ILog log = null);

    public abstract bool TryReadLocalConnectorInfo(
        string directory,
        ILog log,
        [NotNullWhen(true)] out ThirdPartyConnectorInfo myBrivinorServiceInfo);

    public abstract bool TryReadLocalConnectorInfo(
        string directory,
        [NotNullWhen(true)] out ThirdPartyConnectorInfo myBrivinorServiceInfo);


    public ThirdPartyConnectorConfig LoadOrCreateLocalConfig(string directory = null)
    {
        if (!TryReadLocalConnectorConfig(directory, null, out var config))
        {
            // A missing or unreadable config yields a default with port 0, meaning no explicit
            // port. It is not written back.
            config = new ThirdPartyConnectorConfig
            {
                NetTcpPort = 0
            };
        }

        return config;
    }

    public abstract bool TryReadLocalConnectorConfig(
        string directory,
        ILog log,
        [NotNullWhen(true)] out ThirdPartyConnectorConfig config);

    protected async Task WriteLocal<T>(T contract, string directory, string filename, ILog log) where T : class
    {
        if (contract is null)
        {
            throw new ArgumentNullException(nameof(contract));
        }

        var handle = FileLockHandle;
        var acquiredFileLock = false;
        try
        {
            var path = GetServiceDataPath(directory, filename);

            // Obtain a file lock to avoid other connectors reading/writing for a limited time
            acquiredFileLock = await WaitHandleAsync
                .WaitOneAsync(handle, TimeSpan.FromSeconds(5));

            if (!acquiredFileLock)
            {
                log?.Warn($"Failed to obtain a lock for the service-config file at '{path}'. The service-config cannot be written.");
                return;
            }

            // Create truncates an existing file, and FileShare.None blocks other opens while
            // writing.
            await using var stream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None);
            await JsonSerializer.SerializeAsync(stream, contract);
        }
        catch (Exception ex)
        {
            // All failures are swallowed, so callers cannot tell whether the file was written.
            log?.Warn($"Failed to write the service-config file '{filename}': {ex}");
        }
        finally
        {
            // Set only when this call acquired the event, otherwise a second holder would be let
            // in.
            if (acquiredFileLock)
            {
                handle.Set();
            }
        }
    }

    protected bool TryReadLocal<T>(string directory, string filename, ILog log, [NotNullWhen(true)] out T contract)
        where T : class
    {
        contract = null;
        var handle = FileLockHandle;
        var acquiredFileLock = false;
        try
        {
            var path = GetServiceDataPath(directory, filename);
            // Checked before locking, so a missing file returns false without waiting.
            if (!new FileInfo(path).Exists)
            {
                log?.Info($"The service-config file '{path}' does not exist.");
                return false;
            }

            if (!handle.WaitOne(TimeSpan.FromSeconds(3)))
            {
                log?.Info($"Failed to obtain a file lock for the service-config file '{path}'.");
                return false;
            }

            acquiredFileLock = true;

            using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);

            // A JSON literal null deserializes to null and is reported as failure.
            contract = JsonSerializer.Deserialize<T>(stream);
            return contract != null;
        }
        catch (Exception ex)
        {
            log?.Error($"Failed to read service-config from file: {ex}");
            return false;
        }
        finally
        {
            if (acquiredFileLock)
            {
                handle.Set();
            }
        }
    }

    private string GetServiceDataPath(string directory, string filename)
    {
        // Find or create serviceInfo data file
        directory = directory ?? ServiceInfoDir;
        if (string.IsNullOrEmpty(directory))
        {
            throw new ArgumentException("The service-info directory could not be obtained.");
        }

        Directory.CreateDirectory(directory);
        return Path.Combine(directory, filename);
    }
}
