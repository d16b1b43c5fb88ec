/*
 * Queries a web portal for cloud status and turns its allowed-operation list into an
 * operations-availability service aimed at the backend address it reports. That service is then
 * used to decide, for each registered cloud operation provider, whether its AI design operation
 * can run, to probe backend reachability and throughput, and to cancel operations. Each public
 * entry point creates the service per call and disposes it in a finally block. An active path logs
 * failures and shows an offline notification, while a passive path maps failures to status values.
 * Static volatile fields carry the last throughput measurement and reached backend address across
 * instances into the diagnostic display string.
 */
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.AIFeatures.Utilities;
using SylaNex.AIFeatures;
using SylaNex.DentalObjects;
using welnodor.Maintenance;
using DentalConfig;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures;

// AI-Design Cloud-Processing provider that goes through the WebPortal
internal class WebPortalAIDesignProvider : IAIDesignProvider
{
    /// <summary>
    /// Static, so it is shared by every instance; volatile, so readers on other threads see the
    /// latest write. It is written only after a throughput measurement succeeds and stays null
    /// until then.
    /// </summary>
    private static volatile ThroughputMeasurement? _lastThroughputMeasurement;
    /// <summary>
    /// String form of the backend address that completed a throughput measurement.
    /// TechnicalCloudAddressAndEnvironmentDisplayString compares it with the configured address.
    /// </summary>
    private static volatile string? _lastReachedBackendAddress;

    private readonly ILogger _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly ICloudOperationMonitor _operationMonitor;
    private readonly ApplicationSettingsDB _applicationSettings;

    public WebPortalAIDesignProvider(
        ILogger logger,
        IServiceProvider serviceProvider,
        ICloudOperationMonitor operationMonitor,
        ApplicationSettingsDB settings)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _operationMonitor = operationMonitor;
        _applicationSettings = settings;
    }

    /// <summary>
    /// Returns null until some instance has completed a measurement in CheckCloudAvailabilityCore.
    /// </summary>
    public static ThroughputMeasurement? GetLastThroughputMeasurement() => _lastThroughputMeasurement;

    /// <summary>
    /// Gets availability through the active path, which shows the offline notification on failure
    /// and then yields a null Service. It hands that possibly null service to the overload below
    /// and disposes it afterwards, because this overload owns it.
    /// </summary>
    public async Task<IReadOnlyCollection<AIDesignOperationInfo>> GetDesignOperations(
        IAITreatment treatment,
        CancellationToken cancellationToken = default)
    {
        // opening a single ROC for all checks (or none) to prevent repeated scope allocation
        var operationsAvailabilityResult = await CreateOperationsAvailability(cancellationToken);
        var operationsAvailability = operationsAvailabilityResult.Service;
        try
        {
            return await GetDesignOperations(operationsAvailability, treatment, cancellationToken);
        }
        finally
        {
            // Service is null when availability could not be obtained, so there is nothing to
            // dispose.
            if (operationsAvailability != null)
            {
                await operationsAvailability.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Adds exactly one entry per registered provider, in the order GetServices returns them,
    /// because every branch adds once and then continues. The caller keeps ownership of
    /// operationsAvailability and this method does not dispose it.
    /// </summary>
    public async Task<IReadOnlyCollection<AIDesignOperationInfo>> GetDesignOperations(
        IOperationsAvailability? operationsAvailability,
        IAITreatment treatment,
        CancellationToken cancellationToken = default)
    {
        var providers = _serviceProvider.GetServices<ICloudOperationProvider>().ToList();
        // Without availability, every provider is reported as Unavailable, so the result still has
        // one entry per provider.
        if (operationsAvailability == null)
        {
            var operations = new List<AIDesignOperationInfo>();
            operations.AddRange(
                providers.Select(_ => AIDesignOperationInfo.Failed(CloudOperationLackReason.Unavailable)));
            return operations;
        }

        var result = new List<AIDesignOperationInfo>();
        foreach (var provider in providers)
        {
            // The logging scope ends with each loop iteration, so every log line below is tagged
            // with the current treatment and operation id.
            using var _ = _logger.BeginScope(treatment, provider.OperationId);

            // An operation already running for this record and id is returned as is and flagged
            // true. Running the checks below would otherwise create a second operation for it.
            var operation = _operationMonitor.TryGetOperation(treatment.RecordId, provider.OperationId);
            if (operation != null)
            {
                _logger.LogInformation("got executing operation, availability checks skipped");
                result.Add(AIDesignOperationInfo.Available(operation, true));
                continue;
            }

            // The match uses ==, an exact comparison, unlike the case-insensitive matching in
            // CheckCloudAvailabilityCore. SingleOrDefault throws if the allowed list holds the
            // same id twice.
            var allowedOperationInfo = operationsAvailability.AllowedOperations.SingleOrDefault(x =>
                x.OperationId == provider.OperationId);
            if (allowedOperationInfo == null)
            {
                _logger.LogInformation("operation is not allowed");
                result.Add(AIDesignOperationInfo.Failed(CloudOperationLackReason.NotAllowed));
                continue;
            }

            if (!provider.HasNecessaryData(treatment))
            {
                _logger.LogInformation("treatments' necessary data is missing");
                result.Add(AIDesignOperationInfo.Failed(CloudOperationLackReason.Unavailable));
                continue;
            }

            // The portal's expected duration for this operation is passed through. A null result
            // means the provider could not create the operation.
            operation = await provider.CreateOperation(
                treatment,
                operationsAvailability,
                allowedOperationInfo.ExpectedDuration,
                cancellationToken);
            if (operation == null)
            {
                _logger.LogInformation("operation is not available");
                result.Add(AIDesignOperationInfo.Failed(CloudOperationLackReason.Unavailable));
                continue;
            }

            _logger.LogInformation("create operation succeeded");
            // False marks a newly created operation, as opposed to an already executing one.
            result.Add(AIDesignOperationInfo.Available(operation, false));
        }

        return result;
    }

    /// <summary>
    /// Cancellation is rethrown and a login-required authentication fault becomes LoginRequired.
    /// Every other exception propagates to the caller, including a failed throughput measurement
    /// rethrown by the core method.
    /// </summary>
    public async Task<CloudAvailabilityInfo> CheckCloudAvailability(
        CancellationToken cancellationToken = default)
    {
        try
        {
            return await CheckCloudAvailabilityCore(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (AuthenticationException ae) when (ae.FaultCode == CloudOperationFaultCode.UserLoginRequired)
        {
            _logger.LogInformation("User login required while checking cloud availability");
            return CloudAvailabilityInfo.LoginRequired;
        }
    }

    /// <summary>
    /// Works through passive cloud status, passive authentication info, a REST query of operations
    /// online, a throughput measurement, and then the intersection of local provider ids with what
    /// is hosted and what the portal allows. For example, with providers A, B and C, hosted
    /// operations A and B, and portal-allowed B and C, allowedOperations is [A, B] and
    /// knownAvailableOperations is [B]. The result carries [A, B].
    /// </summary>
    private async Task<CloudAvailabilityInfo> CheckCloudAvailabilityCore(
        CancellationToken cancellationToken)
    {
        var availabilityResult = await CreateOperationsAvailabilityPassive(cancellationToken);
        if (availabilityResult.Status == OperationsAvailabilityStatus.LoginRequired)
        {
            return CloudAvailabilityInfo.LoginRequired;
        }
        var availability = availabilityResult.Service;
        try
        {
            // Availability is null when the cloud backend is forbidden by settings or no cloud
            // status was obtained. The finally block then skips disposal.
            if (availability == null)
            {
                return CloudAvailabilityInfo.NoCloud;
            }

            // The passive call takes no token, so cancellation is checked right after it. Equality
            // with AuthenticationInfo.Empty means no usable login is present.
            var authenticationInfo =
                await _serviceProvider.GetRequiredService<WebPortalAccessor>()
                    .GetCurrentAuthenticationInfoPassive();
            cancellationToken.ThrowIfCancellationRequested();

            if (authenticationInfo == AuthenticationInfo.Empty)
            {
                return CloudAvailabilityInfo.LoginRequired;
            }

            // The context relays this one captured authentication info for every request instead
            // of fetching it again.
            var context = AuthenticationContext.WebPortalJwtRelay(
                availability.BackendAddress,
                RequestMetadata.Default,
                _ => Task.FromResult(authenticationInfo));
            using var restClient = context.CreateRestClient<OperationsAvailabilityClient>();
            IReadOnlyCollection<OperationHostingInfo>? operationsOnline;
            try
            {
                operationsOnline = await restClient.GetOperationsOnline(cancellationToken);
            }
            catch (AuthenticationException ae) when (ae.FaultCode == CloudOperationFaultCode.UserLoginRequired)
            {
                _logger.LogInformation("User login required while checking cloud availability");
                return CloudAvailabilityInfo.LoginRequired;
            }

            // No hosted operations counts as the backend being offline. The failure is recorded in
            // statistics and error-report metadata, the user sees the offline notification, and
            // NoCloud is returned.
            if (operationsOnline == null || !operationsOnline.Any())
            {
                SolverenAppInfo.StatisticsLogUsage("CloudBackend.Unavailable");
                ErrorReporting.AddMetaData("DentalCADRPC_LastOnlineStatus", "false");

                ShowBackendOfflineMessageBox();
                return CloudAvailabilityInfo.NoCloud;
            }

            // The measurement runs only once the backend has reported online operations. Upload
            // size, download size and iteration count come from application settings.
            try
            {
                using var gauge = context.CreateGrpcClient<ConnectivityGauge>();
                _lastThroughputMeasurement = await gauge.MeasureThroughput(
                    _applicationSettings.CloudThroughputMeasurementUploadSize,
                    _applicationSettings.CloudThroughputMeasurementDownloadSize,
                    _applicationSettings.CloudThroughputMeasurementIterations,
                    cancellationToken);
                // Set only after a successful measurement, so the display string reports an
                // address as reached only when this point was passed.
                _lastReachedBackendAddress = availability.BackendAddress.ToString();

                SolverenAppInfo.StatisticsLogUsage("CloudBackend.Available");
                ErrorReporting.AddSessionEventForDentalCADRPC($"DentalCADRPC_LastAddressConnected({_lastReachedBackendAddress})");
                ErrorReporting.AddMetaData("DentalCADRPC_LastAddressConnected", _lastReachedBackendAddress);
                ErrorReporting.AddMetaData("DentalCADRPC_LastEnvironment", AIDesignFacade.CloudBackendEnvironment);
                ErrorReporting.AddMetaData("DentalCADRPC_LastOnlineStatus", "true");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (AuthenticationException ae) when (ae.FaultCode == CloudOperationFaultCode.UserLoginRequired)
            {
                _logger.LogInformation("User login required while measuring cloud throughput");
                return CloudAvailabilityInfo.LoginRequired;
            }
            catch (Exception ex)
            {
                SolverenAppInfo.StatisticsLogUsage("CloudBackend.MeasurementFailed");
                _logger.LogWarning(ex, "Throughput measurement failed");
                throw;
            }

            // Local provider ids hosted by at least one online host, compared case-insensitively.
            var allowedOperations = _serviceProvider.GetServices<ICloudOperationProvider>()
                .Select(x => x.OperationId)
                .Where(id => operationsOnline.Any(hosting => hosting.Operations.Any(x => x.Equals(id, StringComparison.OrdinalIgnoreCase))))
                .ToList();

            // The subset the portal's cloud status also allows, again compared case-insensitively.
            var knownAvailableOperations = allowedOperations
                .Where(o => availability.AllowedOperations.Any(ao => o.Equals(ao.OperationId, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            // Checking the hosted list first separates "nothing local is hosted" from "hosted but
            // forbidden by the portal", and each case is recorded with different metadata.
            if (!allowedOperations.Any())
            {
                ErrorReporting.AddSessionEventForDentalCADRPC("DentalCADRPC_LastOperationsOnline()");
                ErrorReporting.AddMetaData("DentalCADRPC_LastOperationsOnline", "");

                SolverenAppInfo.StatisticsLogUsage("CloudBackend.NoOperationsAvailable"); // No local compatible operations available in remote
                return CloudAvailabilityInfo.Unavailable;
            }

            if (!knownAvailableOperations.Any())
            {
                ErrorReporting.AddSessionEventForDentalCADRPC("DentalCADRPC_LastOperationsOnline(Forbidden)");
                ErrorReporting.AddMetaData("DentalCADRPC_LastOperationsOnline", "Forbidden");

                SolverenAppInfo.StatisticsLogUsage("CloudBackend.NoOperationsAvailable"); // Any local operation forbidden by remote configuration
                return CloudAvailabilityInfo.Unavailable;
            }

            // Ids are joined with ';', for example "B;C". The display string reads this back from
            // the metadata.
            var operationsOnlineText = string.Join(';',knownAvailableOperations.Select(o => o.ToString()));
            ErrorReporting.AddSessionEventForDentalCADRPC($"DentalCADRPC_LastOperationsOnline({operationsOnlineText})");
            ErrorReporting.AddMetaData("DentalCADRPC_LastOperationsOnline",operationsOnlineText);

            SolverenAppInfo.StatisticsLogUsage("CloudBackend.OperationsAvailable"); // Compatible operations available 
            foreach (var id in knownAvailableOperations)
            {
                SolverenAppInfo.StatisticsLogUsage($"CloudBackend.OperationAvailable_{id}");
            }

            // Returns the hosted list rather than the portal-filtered one, together with the
            // measurement just taken.
            return CloudAvailabilityInfo.Available(allowedOperations, _lastThroughputMeasurement);
        }
        finally
        {
            // Runs for every return and exception once availability was obtained, so the service
            // created by the passive path is always released.
            if (availability != null)
            {
                await availability.DisposeAsync();
            }
        }
    }


    /// <summary>
    /// Active path: cancellation is rethrown, and every other failure, including the forbidden
    /// setting or a missing cloud status, is logged, shown as the offline notification, and
    /// returned as Unavailable. The caller owns the returned Service and must dispose it.
    /// </summary>
    public async Task<OperationsAvailabilityResult> CreateOperationsAvailability(
        CancellationToken cancellationToken = default)
    {
        try
        {
            return await CreateOperationsAvailabilityCore(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "failure getting operations availability");
            ShowBackendOfflineMessageBox();
            return OperationsAvailabilityResult.Unavailable;
        }
    }

    /// <summary>
    /// Failures are thrown instead of returned, so the outer catch handles them all the same way
    /// and shows the notification.
    /// </summary>
    private async Task<OperationsAvailabilityResult> CreateOperationsAvailabilityCore(
        CancellationToken cancellationToken)
    {
        if (Config.ApplicationSettings.CloudBackendForbidden)
        {
            throw new InvalidOperationException("CloudBackendForbiddenIsTrue");
        }

        var cloudStatus = await _serviceProvider.GetRequiredService<WebPortalAccessor>()
            .GetCloudStatus(cancellationToken);
        if (cloudStatus == null)
        {
            SolverenAppInfo.StatisticsLogUsage("CloudBackend.WebPortalGetCloudStatusFailed"); // Failed to connect to WebPortal to retrieve cloud status
            _logger.LogInformation("cloud status unavailable");
            throw new InvalidOperationException("WebPortalCloudStatus unavailable");
        }

        SolverenAppInfo.StatisticsLogUsage("CloudBackend.WebPortalGetCloudStatusSucceeded");

        return OperationsAvailabilityResult.Available(BuildOperationsAvailability(cloudStatus));
    }
    
    /// <summary>
    /// Passive path: only cancellation escapes, no notification is shown, and a login-required
    /// status from the portal is reported separately from Unavailable.
    /// </summary>
    private async Task<OperationsAvailabilityResult> CreateOperationsAvailabilityPassive(
        CancellationToken cancellationToken)
    {
        if (Config.ApplicationSettings.CloudBackendForbidden)
        {
            return OperationsAvailabilityResult.Unavailable;
        }

        try
        {
            var cloudStatusResult = await _serviceProvider.GetRequiredService<WebPortalAccessor>()
                .GetCloudStatusPassive(cancellationToken);
            if (cloudStatusResult.Status == WebPortalAccessor.CloudStatusResultStatus.LoginRequired)
            {
                return OperationsAvailabilityResult.LoginRequired;
            }
            var cloudStatus = cloudStatusResult.CloudStatus;
            if (cloudStatus == null)
            {
                SolverenAppInfo.StatisticsLogUsage("CloudBackend.WebPortalGetCloudStatusFailed"); // Failed to connect to WebPortal to retrieve cloud status
                _logger.LogInformation("cloud status unavailable");
                return OperationsAvailabilityResult.Unavailable;
            }

            SolverenAppInfo.StatisticsLogUsage("CloudBackend.WebPortalGetCloudStatusSucceeded");

            return OperationsAvailabilityResult.Available(BuildOperationsAvailability(cloudStatus));
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "failure getting operations availability passively");
            return OperationsAvailabilityResult.Unavailable;
        }
    }

    /// <summary>
    /// new Uri throws for a malformed or relative URL, and both callers catch that as Unavailable.
    /// Only entries marked IsAllowed are kept, each paired with its expected duration, and these
    /// become the AllowedOperations checked elsewhere.
    /// </summary>
    private OperationsAvailabilityService BuildOperationsAvailability(WebPortalAccessor.CloudStatus cloudStatus)
    {
        var backendAddress = new Uri(cloudStatus.CloudUrl);
        DentalConfig.ErrorReporting.AddMetaData("DentalCADRPC_LastAddressReceivedToConnectTo", backendAddress.ToString());

        var operations = new List<OperationInfo>();
        operations.AddRange(cloudStatus.Operations
            .Where(x => x.IsAllowed)
            .Select(x => new OperationInfo(x.OperationId, x.ExpectedDurationTimeSpan)));
        IReadOnlyList<OperationInfo> allowedOperations = operations;

        _logger.LogInformation(
            "WebPortalAIDesignProvider - cloud Url: {CloudUrl}",
            cloudStatus.CloudUrl);
        _logger.LogInformation(
            "WebPortalAIDesignProvider - allowed operations:\n{AllowedOperations}",
            string.Join('\n', allowedOperations));
        // Each OperationInfo is rendered with its ToString, one per line.
        ErrorReporting.AddSessionEvent($"AIDesignProviderAllowedOperations:\n{string.Join('\n', allowedOperations)}");

        return new OperationsAvailabilityService(
            backendAddress,
            allowedOperations,
            _applicationSettings,
            _logger);
    }

    /// <summary>
    /// Cancels operations through the provider that owns their id and returns the flattened
    /// results. If availability cannot be obtained, the notification is shown and an empty array is
    /// returned without cancelling anything.
    /// </summary>
    public async Task<IReadOnlyCollection<ICloudOperation>> CancelOperations(
        IReadOnlyCollection<ICloudOperation> operations,
        CancellationToken cancellationToken)
    {
        var opsAvailabilityResult = await CreateOperationsAvailability(cancellationToken);
        var ownedAvailability = opsAvailabilityResult.Service;
        try
        {
            IOperationsAvailability? operationsAvailability;
            if (ownedAvailability != null)
            {
                operationsAvailability = ownedAvailability;
            }
            else
            {
                return Array.Empty<ICloudOperation>();
            }
            
            // ToDictionary throws if two providers share an OperationId. The lookup below uses the
            // default, case-sensitive string comparison.
            var providers = _serviceProvider.GetServices<ICloudOperationProvider>()
                .ToDictionary(x => x.OperationId);
            
            // Each id group is handed to its provider as one batch, and the groups run
            // concurrently. An id with no registered provider faults that group's task with
            // InvalidOperationException.
            var tasks = operations.GroupBy(x => x.Id).Select(async grouping =>
            {
                var operationId = grouping.Key;
                var entries = grouping.ToList();
                if (providers.TryGetValue(operationId, out var provider))
                {
                    return await provider.CancelOperations(operationsAvailability, entries, cancellationToken);
                }
                throw new InvalidOperationException($"Unknown CloudOperation Id {operationId}");
            }).ToList();
            // WhenAll waits for every group. If any group faulted, awaiting it rethrows that
            // exception, and the finally block still disposes the availability.
            var opsArray = await Task.WhenAll(tasks);
            // Results are concatenated in group order, which follows the first appearance of each
            // id in the input.
            return opsArray.Aggregate(new List<ICloudOperation>(), (acc, ops) =>
            {
                acc.AddRange(ops);
                return acc;
            });
        }
        finally
        {
            if (ownedAvailability != null)
            {
                await ownedAvailability.DisposeAsync();
            }
        }
    }
    
    /// <summary>
    /// Builds a product name and version string and shows a persistent error notification. It
    /// contains the further-information text and the technical details from
    /// TechnicalCloudAddressAndEnvironmentDisplayString.
    /// </summary>
    private void ShowBackendOfflineMessageBox()
    {
        var clientVersionInfo = $"{Config.ApplicationSettings.VendorProductName} {Config.ApplicationSettings.VendorProductVersion}{Config.ApplicationSettings.VendorProductVersionAboutBoxExtended}";

        var showMessageBoxText = ConfigBase.Translation["AIDesign.CloudBackendOffline"];
        _ = showMessageBoxText;

        SolverenNotificationWithRelationToOnlinePortals.Show(
            ConfigBase.Translation["AIDesign.CloudBackendOffline.FurtherInformation"] +
            Environment.NewLine +
            Environment.NewLine +
            ConfigBase.Translation.StringFormat(
                "AIDesign.CloudBackendOffline.TechnicalDetails",
                clientVersionInfo,
                TechnicalCloudAddressAndEnvironmentDisplayString),
                "AIDesign.CloudBackendOffline",
                System.Windows.MessageBoxImage.Error,
                persistent: true,
                source: nameof(ShowBackendOfflineMessageBox),
                helpLink: ""
            );
    }

    /// <summary>
    /// Builds multi-line diagnostic text: the environment, the reached or configured backend
    /// address, the last known operations and features from error-report metadata, a client branch
    /// line, and the start guid, which is always last.
    /// </summary>
    public string TechnicalCloudAddressAndEnvironmentDisplayString
    {
        get
        {
            var result = "";
            var configuredAddress = WebPortalAccessor.Instance.CloudBackendAddress;
            
            var env = DentalConfig.ErrorReporting.GetMetaData("DentalCADRPC_LastEnvironment");
            // Falls back to the facade's environment when the metadata key was never set, which
            // happens when no measurement has completed yet.
            if (string.IsNullOrWhiteSpace(env))
            {
                env = AIDesignFacade.CloudBackendEnvironment; // if nobody talked to cad-rpc so far, going with this
            }
            result += "CloudBackend_Environment:" + (string.IsNullOrWhiteSpace(env) ? "???" : env) +  Environment.NewLine;
            
            var actualAddress = _lastReachedBackendAddress;
            if (!string.IsNullOrWhiteSpace(actualAddress))
            {
                // Counts as matching when the reached address equals the configured one or begins
                // with it, for instance when the reached form only appends a trailing path
                // segment. Otherwise both are shown.
                if (actualAddress == configuredAddress || configuredAddress != null && actualAddress.StartsWith(configuredAddress))
                {
                    result += "CloudBackend_Address (Reached):" + actualAddress +  Environment.NewLine;
                }
                else
                {
                    result += "CloudBackend_Address (Reached):" + actualAddress +
                              " (Settings is different: " + configuredAddress + ")" +  Environment.NewLine;
                }
            }
            else
            {
                // No measurement has completed, so only the configured address is shown. A null
                // address concatenates as nothing.
                result += "CloudBackend_Address (Not Reached):" + configuredAddress +  Environment.NewLine;
            }

            var lastOperations = DentalConfig.ErrorReporting.GetMetaData("DentalCADRPC_LastOperationsOnline");
            if (!string.IsNullOrWhiteSpace(lastOperations))
            {
                result += "CloudBackend_KnownAvailableOperations:" + lastOperations + Environment.NewLine;
            }
            
            var lastFeatures = DentalConfig.ErrorReporting.GetMetaData("DentalCADRPC_LastFeaturesOnline");
            if (!string.IsNullOrWhiteSpace(lastFeatures))
            {
                result += "CloudBackend_KnownAvailableFeatures:" + lastFeatures + Environment.NewLine;
            }

            // The branch line is added only when this check returns false for both build strings.
            var isNightlyRemote = AppHelper._BuildInfo_CheckForReleaseBranch(false, SylaNex.DentalObjects.BuildInfo.BuildSystemString);
            var isNightlyLocal = AppHelper._BuildInfo_CheckForReleaseBranch(false, DentalConfig.BuildInfo.BuildSystemString);
            if (!isNightlyRemote && !isNightlyLocal)
            {
                var branchNameLocal = AppHelper._BuildInfo_GetBranchName(DentalConfig.BuildInfo.BuildSystemString);
                result += Environment.NewLine + "Client-Branch: " + branchNameLocal;
            }
            
            result += Environment.NewLine + "Client-StartGuid: " + DentalConfig.ErrorReporting.StartGuid;
            
            return result;
        }
    }
}
