using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using DentalConfig;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.AIFeatures.CloudOperations.CrownGeneration;
using SylaNex.AIFeatures.DataAccess;
using SylaNex.AIFeatures.Utilities;
using SylaNex.AIFeatures.ViewModels;
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.DataAccess.DAO.Treatment;
using SylaNex.DataAccess.Model.Treatment;
using welnodor.Maintenance;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace SylaNex.AIFeatures;

public static class AIDesignFacade
{
    public record StartupInfo(bool AIFeaturesEnabled, string ProductName, string AssemblyVersion,
        ICrownOperationPresubmitHook PreSubmitTreatmentsCheck);

    private static bool _isAIFeaturesEnabled;
    private static ICrownOperationPresubmitHook _preSubmitTreatmentsCheck = new DefaultPreSubmitTreatmentsCheck();
    private static ITreatmentUnsavedChangesProvider _treatmentUnsavedChangesProvider = new DefaultTreatmentUnsavedChangesProvider();
    private static Lazy<ServiceProvider> _serviceProvider = new(ConfigureServices);

    public static void Init(
        StartupInfo startupInfo,
        ITreatmentPresenter treatmentPresenter,
        ITreatmentUnsavedChangesProvider? treatmentUnsavedChangesProvider = null)
    {
        if (_serviceProvider.IsValueCreated)
        {
            _serviceProvider.Value.Dispose();
        }

        _isAIFeaturesEnabled = startupInfo.AIFeaturesEnabled;
        NotificationsFacility.Initialize(ConfigBase.Translation, treatmentPresenter);
        _preSubmitTreatmentsCheck = startupInfo.PreSubmitTreatmentsCheck;
        _treatmentUnsavedChangesProvider = treatmentUnsavedChangesProvider ?? new DefaultTreatmentUnsavedChangesProvider();

        _serviceProvider = new(ConfigureServices);

        if (_isAIFeaturesEnabled)
        {
            LogStartupMessage(startupInfo.ProductName, startupInfo.AssemblyVersion);
            InitGenericMaterialImages();
            SolverenAppInfo.StatisticsLogUsage("AIDesign.Enabled");
        }
        else
        {
            SolverenAppInfo.StatisticsLogUsage("AIDesign.Disabled");
        }
    }

    public static bool IsEnabled => _isAIFeaturesEnabled;

    public static string CurrentUser => $"{Environment.MachineName}\\{Environment.UserName}";

    /// <summary>
    /// Checks if there are not started designs are pending or completed/outdated operations.
    /// </summary>
    public static bool HasNotStartedDesigns
    {
        get
        {
            if (_isAIFeaturesEnabled == false || _serviceProvider.IsValueCreated == false)
            {
                return false;
            }

            var operationMonitor = _serviceProvider.Value.GetRequiredService<ICloudOperationMonitor>();
            if (operationMonitor.HasPendingSubmissions)
            {
                return true;
            }

            // don't use here operationMonitor.HasRegisteredOperations(),
            // since a running operation is always certainly started, even if it's in a pending state!

            return operationMonitor.SearchOperations((_, x) => x.Status != CloudOperationStatus.Running).Any();
        }
    }

    public static async Task<IReadOnlyCollection<OperationCancellationResult>>
        CancelNotStartedAIDesignsAsync(string cancelReason, bool showCancelNotification,
            CancellationToken cancellationToken = default)
    {
        EnsureAIFeaturesEnabled();

        var operationMonitor = _serviceProvider.Value.GetRequiredService<ICloudOperationMonitor>();

        DefaultLogger.LogInformation("Cancellation of starting AI design reason {cancelReason}", cancelReason);

        var timeout = TimeSpan.FromSeconds(Config.ApplicationSettings.AIDesignCancellationTimeoutInSeconds);

        operationMonitor.SuspendSubmissions();
        try
        {
            using var drainCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            drainCts.CancelAfter(timeout);

            try
            {
                if (operationMonitor.HasPendingSubmissions)
                {
                    DefaultLogger.LogInformation(
                        "Cancellation of starting AI design reason {cancelReason} must wait for Pending Submissions now ...",
                        cancelReason);

                    while (operationMonitor.HasPendingSubmissions)
                    {
                        await Task.Delay(Config.ApplicationSettings.AIDesignCancellationPendingSubmissionsSweepsDelay,
                            drainCts.Token);
                    }

                    DefaultLogger.LogInformation(
                        "Cancellation of starting AI design reason {cancelReason} must wait for Pending Submissions done.",
                        cancelReason);
                }
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                DefaultLogger.LogWarning(
                    "Timed out waiting for pending AI design submissions to settle for reason {cancelReason}; proceeding to cancel already-registered operations anyway",
                    cancelReason);
            }

            using var sweepCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            sweepCts.CancelAfter(timeout);

            return await operationMonitor.TryCancelOperations(
                (_, x) => x.Status != CloudOperationStatus.Running,
                showCancelNotification,
                sweepCts.Token);
        }
        finally
        {
            operationMonitor.ResumeSubmissions();
        }
    }

    public static bool HasExecutingDesignForTreatment(
        Treatment treatment,
        out bool canBeCancelled)
    {
        ArgumentNullException.ThrowIfNull(treatment);
        if (_isAIFeaturesEnabled == false || _serviceProvider.IsValueCreated == false)
        {
            canBeCancelled = false;
            return false;
        }

        var services = _serviceProvider.Value;
        var operationMonitor = services.GetRequiredService<ICloudOperationMonitor>();
        var operations = new List<(bool IsExecuting, bool IsCancellable)>();
        foreach (var x in services.GetServices<ICloudOperationProvider>())
        {
            try
            {
                var isExecuting = x.HasExecutingDesign(treatment);
                var isCancellable =
                    isExecuting &&
                    operationMonitor.TryGetOperation(treatment.RecordId, x.OperationId) is not null;
                operations.Add((isExecuting, isCancellable));
            }
            catch (Exception e)
            {
                DefaultLogger.LogWarning(e,
                    "outdated executing design check failed for {OperationId} {TreatmentId}",
                    x.OperationId,
                    treatment.RecordId);
                operations.Add((IsExecuting: false, IsCancellable: false));
            }
        }

        var executingOperations = operations.Where(x => x.IsExecuting).ToList();
        canBeCancelled =
            executingOperations.Count > 0 &&
            executingOperations.All(x => x.IsCancellable);
        return executingOperations.Count > 0;
    }

    public static async Task<bool> ResetOutdatedDesignAvailabilityForTreatmentAsync(
        Treatment treatment,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(treatment);
        if (_isAIFeaturesEnabled == false || _serviceProvider.IsValueCreated == false)
        {
            return true;
        }

        var allSucceeded = true;
        foreach (var provider in _serviceProvider.Value.GetServices<ICloudOperationProvider>())
        {
            try
            {
                await provider.ResetOutdatedOperationAvailabilityAsync(treatment, cancellationToken);
            }
            catch (Exception e)
            {
                DefaultLogger.LogWarning(e,
                    "reset outdated design availability failed for {OperationId} {TreatmentId}",
                    provider.OperationId,
                    treatment.RecordId);
                allSucceeded = false;
            }
        }
        return allSucceeded;
    }

    public static async Task<IReadOnlyCollection<OperationCancellationResult>>
        CancelExecutingDesignsForTreatmentAsync(
            long treatmentId, string cancelReason,
            bool showCancelNotification,
            CancellationToken cancellationToken = default)
    {
        EnsureAIFeaturesEnabled();

        var operationMonitor = _serviceProvider.Value.GetRequiredService<ICloudOperationMonitor>();

        DefaultLogger.LogInformation(
            "Cancellation of running AI design for treatment {TreatmentId} reason {cancelReason}",
            treatmentId,
            cancelReason);

        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cancellation.CancelAfter(TimeSpan.FromSeconds(Config.ApplicationSettings.AIDesignCancellationTimeoutInSeconds));

        try
        {
            return await operationMonitor.TryCancelOperations(
                (treatment, _) => treatment.RecordId == treatmentId,
                showCancelNotification,
                cancellation.Token);
        }
        catch (Exception e)
        {
            DefaultLogger.LogWarning(e,
                "Cancellation of running AI design for treatment {TreatmentId} reason {cancelReason} failed)",
                treatmentId,
                cancelReason);
            return Array.Empty<OperationCancellationResult>();
        }
    }

    public static ISingleTreatmentAIDesignViewModel SingleTreatmentAIDesignViewModel()
    {
        EnsureAIFeaturesEnabled();
        return _serviceProvider.Value.GetRequiredService<ISingleTreatmentAIDesignViewModel>();
    }

    public static AIFeaturesStatusViewModel AIFeaturesStatusViewModel()
    {
        EnsureAIFeaturesEnabled();
        return _serviceProvider.Value.GetRequiredService<AIFeaturesStatusViewModel>();
    }

    public static IMultiTreatmentAIDesignViewModel MultiTreatmentAIDesignViewModel(CancellationToken cancelAndStopEverythingToken)
    {
        EnsureAIFeaturesEnabled();

        return ActivatorUtilities.CreateInstance<MultiTreatmentAIDesignViewModel>(
            _serviceProvider.Value, cancelAndStopEverythingToken);
    }

    public static ICloudOperationWatcherManager CloudOperationWatcherManager(
        int maxParallelWatcherConcurrency,
        GenericLimiter subtaskLimiter,
        CancellationToken cancelAndStopEverythingToken)
    {
        EnsureAIFeaturesEnabled();

        return _serviceProvider.Value
            .GetRequiredService<ICloudOperationWatcherManagerFactory>()
            .Create(maxParallelWatcherConcurrency, subtaskLimiter, () => IsOnline, cancelAndStopEverythingToken);
    }

    internal static HybridCache GetCache()
    {
        return _serviceProvider.Value.GetRequiredService<HybridCache>();
    }

    public static AssignAIDesignStatusViewModelResult AssignAIDesignStatusViewModel(
        IEnumerable<TreatmentDescription> treatments,
        Func<long, bool> treatmentHasUnsavedChangesResolver,
        GenericLimiter initializationLimiter,
        TimeSpan initializationLimiterDelay,
        ICloudOperationWatcherManager cloudOperationWatcherManager,
        CancellationToken cancelAndStopEverythingToken)
    {
        EnsureAIFeaturesEnabled();

        var services = _serviceProvider.Value;
        var messenger = services.GetRequiredService<IMessenger>();
        var aiDesignProvider = services.GetRequiredService<IAIDesignProvider>();
        var logger = services.GetRequiredService<ILogger>();
        var treatmentDao = services.GetRequiredService<ITreatmentDao>();
        var operationMonitor = services.GetRequiredService<ICloudOperationMonitor>();
        var staleJobStatusRecovery = services.GetRequiredService<StaleJobStatusRecovery>();

        var sharedOperationsAvailability = new SharedOperationsAvailability(aiDesignProvider);

        var assignAIDesignStatusViewModelResult = new AssignAIDesignStatusViewModelResult(sharedOperationsAvailability);
        Action<IAIDesignOperationStatusSource,AIDesignStatusInitializationOutcome, bool> onInitialized = assignAIDesignStatusViewModelResult.OnInitialized;

        using var assignmentCompletionScope =
            new DisposableAction(
                assignAIDesignStatusViewModelResult.FinishAssignment,
                "FinishAssignment");

        foreach (var treatment in treatments)
        {
            var viewModel = new TreatmentAIDesignStatusViewModel(
                treatment, messenger, aiDesignProvider, sharedOperationsAvailability, treatmentDao, operationMonitor, staleJobStatusRecovery,
                logger, treatmentHasUnsavedChangesResolver, Config.ApplicationSettings.AIDesignAllowCloudOperationRestarts,
                initializationLimiter, initializationLimiterDelay, onInitialized,
                cloudOperationWatcherManager, cancelAndStopEverythingToken);

            treatment.AIDesignStatus = viewModel;
            assignAIDesignStatusViewModelResult.Add(treatment, viewModel);
        }

        return assignAIDesignStatusViewModelResult;
    }

    /// <summary>
    /// A filter for the AI design operation status, which observes a collection of <see cref="TreatmentDescription"/>s,
    /// providing filters for ongoing/completed and deleted/active projects.
    ///
    /// It provides events for treatments becoming available for a certain AI design status.
    /// </summary>
    public static IAIDesignOperationStatusFilter AIDesignOperationStatusFilter(
        ObservableCollection<TreatmentDescription> statusSources,
        bool isDeletedProjectsShown)
    {
        EnsureAIFeaturesEnabled();
        return new AIDesignOperationStatusFilterViewModel(statusSources, isDeletedProjectsShown);
    }

    /// <summary>
    /// Returns the crown-generation style applied for the given treatment, or
    /// <c>null</c> when no crown-generation style is recorded for that treatment.
    /// </summary>
    public static string? GetCrownGenerationStyle(Treatment treatment)
    {
        ArgumentNullException.ThrowIfNull(treatment);
        if (_isAIFeaturesEnabled == false)
        {
            return null;
        }

        var services = _serviceProvider.Value;
        var logger = services.GetRequiredService<ILogger>();
        string operationOid = CrownGenerationOperation.Oid;
        using var _ = logger.BeginScope(treatment, operationOid);

        var operationState = services
            .GetRequiredService<ICloudOperationStateDao>()
            .Get(treatment.RecordId, operationOid);

        if (operationState?.ExtraData is not { Length: > 0 } extraData)
        {
            return null;
        }

        Exception? failure = null;
        try
        {
            var appliedStyle = CrownGenerationJobData.FromJson(operationState.ExtraData)?.GenerationStyle;
            if (string.IsNullOrEmpty(appliedStyle) == false)
            {
                logger.LogInformation("got applied {CrownGenStyle}", appliedStyle);
                return appliedStyle;
            }
        }
        catch (Exception e)
        {
            failure = e;
        }

        logger.LogWarning(failure, "failure getting applied crown generation style from operation data");
        return null;
    }

    public static string CloudBackendEnvironment => Config.ApplicationSettings.PortalClientDefaultWebPortalEnvironment;

    public static bool IsOnline => AIFeaturesStatusViewModel().IsOnline;

    public static ILogger DefaultLogger => _serviceProvider.Value.GetService<ILogger>() ??
                                           NullLogger.Instance;

    private static ServiceProvider ConfigureServices()
    {
        var services = new ServiceCollection();
        if (_isAIFeaturesEnabled)
        {
            services.AddLogging(logging =>
            {
                logging.AddLog4Net(new Log4NetProviderOptions
                {
                    ExternalConfigurationSetup = true,
                    LoggingEventFactory = new DeduplicatingLog4NetLoggingEventFactory()
                });

                logging.SetMinimumLevel(GetMinimumLogLevel());
            });
            services.AddSingleton(ConfigBase.Translation);
            services.AddSingleton(Config.ApplicationSettings);

            // creators
            services.AddSingleton<ILogger>(sp => CreateDefaultLogger(sp));

            var notifications = NotificationsFacility.Instance;
            services.AddSingleton(_ => notifications);
            services.AddSingleton<INotificationsFacility>(_ => notifications);

            services.AddSingleton<IMessenger>(Messenger.Default);
            services.AddSingleton<ITreatmentDao>(_ =>
                new BackgroundTreatmentDao(new TreatmentDAOHibernate()));
            services.AddSingleton<ICloudOperationStateDao>(_ =>
                new BackgroundCloudOperationStateDao(new CloudOperationStateDao()));

            services.AddSingleton<StaleJobStatusRecovery>();

            services.AddSingleton(_preSubmitTreatmentsCheck);

            services.AddSingleton(_treatmentUnsavedChangesProvider);
            services.AddSingleton(services => new AIFeaturesStatusViewModel(
                () => services.GetRequiredService<IAIDesignProvider>(),
                services.GetRequiredService<WebPortalAccessor>(),
                Config.ApplicationSettings,
                services.GetRequiredService<ILogger>()));

            services.AddSingleton(new CrownGenerationFeatureFlagParser());

            services.AddHybridCache();

            services.AddSingleton(WebPortalAccessor.Instance);
            services.AddSingleton<ICloudOperationProvider, CrownGenerationOperationProvider>();
            services.AddSingleton(new CloudOperationMonitorOptions
            {
                OperationExecutionTimeout =
                    Config.ApplicationSettings.AIDesignOperationTimeoutInSeconds < 0
                        ? null
                        : TimeSpan.FromSeconds(Config.ApplicationSettings.AIDesignOperationTimeoutInSeconds),
                MaxParallelCalculations = Config.ApplicationSettings.AIDesignMaxParallelCalculations
            });
            services.AddSingleton<ICloudOperationMonitor, CloudOperationMonitor>();
            services.AddSingleton<ICloudOperationSubmitter, CloudOperationSubmitter>();
            services.AddSingleton<ICloudOperationWatcherManagerFactory, CloudOperationWatcherManagerFactory>();

            services.AddSingleton<IAIDesignProvider, WebPortalAIDesignProvider>();

            // job
            services.AddSingleton<JobCancellationContext>();

            // viewmodel
            services.AddTransient<ISingleTreatmentAIDesignViewModel, SingleTreatmentAIDesignViewModel>();
        }

        var serviceProvider = services.BuildServiceProvider();
        return serviceProvider;
    }

    private static ILogger CreateDefaultLogger(this IServiceProvider serviceProvider)
    {
        return serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger("AIDesignCommon");
    }

    private static void EnsureAIFeaturesEnabled([CallerMemberName] string? caller = null)
    {
        if (_isAIFeaturesEnabled == false)
        {
            throw new InvalidOperationException($"AIFeatures should be enabled, to get used via '{caller}'");
        }
    }

    private static void InitGenericMaterialImages()
    {
        var genericImages = GenericMaterialImages.GetAllGenericImages();
        if (genericImages is {Count: 0})
        {
            GenericMaterialImages.GetResource("Dummy");
        }
    }

    private static LogLevel GetMinimumLogLevel()
    {
        var minLevel = LogLevel.None;

        if (ConfigurationManager.GetSection("log4net") is not XmlElement log4netConfig)
        {
            return minLevel;
        }

        var loggerNodes = log4netConfig.SelectNodes("./logger[appender-ref[@ref='ai-features']]");

        if (loggerNodes is not { Count: > 0 })
        {
            return minLevel;
        }

        foreach (XmlNode? loggerNode in loggerNodes)
        {
            var levelValue = loggerNode?.SelectSingleNode("./level")?.Attributes?.GetNamedItem("value")?.Value;

            if (string.IsNullOrEmpty(levelValue))
            {
                continue;
            }

            var level = levelValue.ToUpperInvariant() switch
            {
                "ALL" => LogLevel.Trace,
                "DEBUG" => LogLevel.Debug,
                "INFO" => LogLevel.Information,
                "WARN" => LogLevel.Warning,
                "ERROR" => LogLevel.Error,
                "FATAL" => LogLevel.Critical,
                "OFF" => LogLevel.None,
                _ => LogLevel.None
            };

            if (level < minLevel)
            {
                minLevel = level;
            }
        }

        return minLevel;
    }

    private static void LogStartupMessage(string productName, string assemblyVersion)
    {
        var logAIDesignBase = typeof(AIDesignFacade).Assembly;
        var separator = new string('=', productName.Length);
        var sb = new StringBuilder()
            .AppendLine(separator)
            .AppendLine(productName)
            .AppendLine($"Version: {assemblyVersion}")
            .AppendLine($"AIFeaturesVersion: {logAIDesignBase.GetName().Version}")
            .AppendLine($"AIFeaturesEnabled: {_isAIFeaturesEnabled}")
            .AppendLine($"CloudBackendEnvironment: {CloudBackendEnvironment}");

#if DEBUG
        sb.AppendLine("Build configuration: Debug");
#else
        sb.AppendLine("Build configuration: Release");
#endif
        sb.AppendLine($"Debugging: {Debugger.IsAttached}")
            .Append(separator);

        _serviceProvider.Value.GetRequiredService<ILogger>()?.LogInformation(sb.ToString());
    }
}
