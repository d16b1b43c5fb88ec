using static SylaNex.Config;
using DentalConfig;
using DentalConfig.Utils;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.DentalObjects.Caching.Extensions;
using SylaNex.DentalObjects.Utils;
using Welnodor.WebPortalClient;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Xml.Linq;

#nullable enable

namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// Provides methods for interacting with the WebPortal client to start cloud operations.
/// </summary>
/// <remarks>
/// This class offers a singleton-based interface for common WebPortal client tasks, such as creating cloud operations,retrieving
/// the cloud backend address, and accessing authentication information.
/// </remarks>
internal class WebPortalAccessor
{
    /// <summary>
    /// Gets the singleton instance of the <see cref="WebPortalAccessor"/> class.
    /// </summary>
    public static readonly WebPortalAccessor Instance = new();

    public record CloudStatus(string CloudUrl, IReadOnlyCollection<Welnodor.WebPortalClient.Models.CloudOperationInfo> Operations);

    public enum CloudStatusResultStatus
    {
        Available,
        Unavailable,
        LoginRequired
    }

    /// <summary>
    /// CloudStatus is set only for Available; the other two states share the static instances.
    /// </summary>
    public record CloudStatusResult(CloudStatusResultStatus Status, CloudStatus? CloudStatus)
    {
        public static readonly CloudStatusResult Unavailable = new(CloudStatusResultStatus.Unavailable, null);
        public static readonly CloudStatusResult LoginRequired = new(CloudStatusResultStatus.LoginRequired, null);

        public static CloudStatusResult Available(CloudStatus cloudStatus)
            => new(CloudStatusResultStatus.Available, cloudStatus);
    }

    /// <summary>
    /// Volatile because it is written after awaits and read through CloudBackendAddress without a
    /// lock.
    /// </summary>
    private volatile string? _cloudBackendAddress = null;

    /// <summary>
    /// All login prompts from this class go through this single operation.
    /// </summary>
    private readonly SharedAsyncOperation<bool> _loginUserOperation;
    private readonly object _authenticationStateEventGuard = new();
    private EventHandler? _authenticationStateChanged;
    private WebPortalService? _authenticationStateEventSource;
    private readonly Lazy<Microsoft.Extensions.Logging.ILogger> _logger = new(() => AIDesignFacade.DefaultLogger);
    private readonly Lazy<Microsoft.Extensions.Caching.Hybrid.HybridCache> _cache = new(() => AIDesignFacade.GetCache());


    /// <summary>
    /// Initializes a new instance of the <see cref="WebPortalAccessor"/> class.
    /// </summary>
    /// <remarks>
    /// WebPortalAccessor is the singleton instance entry point. The constructor is private to prevent direct instantiation.
    /// </remarks>
    private WebPortalAccessor()
    {
        _loginUserOperation = new SharedAsyncOperation<bool>(ForceLogin);
    }

    /// <summary>
    /// Gets the cached address of the cloud backend, if available.
    /// </summary>
    /// <remarks>
    /// Use <see cref="GetCloudStatus"/> explicitly to update the cached address of the cloud backend.
    /// May return <c>null</c> if the cloud backend address has not been retrieved.
    /// </remarks>
    public string? CloudBackendAddress => _cloudBackendAddress;

    /// <summary>
    /// The subscription to the portal service is made on the first add and dropped when the last
    /// handler is removed. Each add re-checks WebPortalService.Current, so a replaced service is
    /// picked up on the next add. The lock keeps the handler list and the subscription in step.
    /// </summary>
    public event EventHandler? AuthenticationStateChanged
    {
        add
        {
            lock (_authenticationStateEventGuard)
            {
                _authenticationStateChanged += value;
                EnsureAuthenticationStateEventSubscription();
            }
        }
        remove
        {
            lock (_authenticationStateEventGuard)
            {
                _authenticationStateChanged -= value;
                if (_authenticationStateChanged is null)
                {
                    RemoveAuthenticationStateEventSubscription();
                }
            }
        }
    }

    /// <summary>
    /// May show a login prompt. Returns null when the portal is absent, the status is missing,
    /// login fails or cloud is disabled. Other failed statuses throw AuthenticationException;
    /// cancellation throws OperationCanceledException.
    /// </summary>
    public async Task<CloudStatus?> GetCloudStatus(CancellationToken cancellationToken)
    {
        // Cleared before any await, so after an unavailable, failed or disabled status the address
        // reads null rather than a stale value from an earlier call.
        _cloudBackendAddress = null;

        var webPortal = WebPortalService.Current;
        if (webPortal is null)
        {
            _logger.Value.LogWarning("WebPortalService is not available. Check '/PortalClientEnabled' startup argument");
            return null;
        }

        var statusResult = await webPortal.CloudOperations.GetStatusAsync(cancellationToken);
        if (statusResult is null)
        {
            _logger.Value.LogWarning("WebPortalAccessor: WebPortal cloud status unavailable");
            return null;
        }

        // At most one login and one repeated status request; the second result is not retried
        // again.
        if (statusResult.UserLoginRequired)
        {
            if (!await _loginUserOperation.RunAsync(cancellationToken))
            {
                return null;
            }

            statusResult = await webPortal.CloudOperations.GetStatusAsync(cancellationToken);
            if (statusResult is null)
            {
                _logger.Value.LogWarning("WebPortalAccessor: WebPortal cloud status unavailable after login");
                return null;
            }
        }

        // The cancellation check must come before EnsureSuccessfulStatusResult, so a cancelled
        // request surfaces as OperationCanceledException rather than being wrapped in an
        // AuthenticationException.
        if (IsCancellationFailure(statusResult))
        {
            throw new OperationCanceledException(cancellationToken);
        }
        EnsureSuccessfulStatusResult(statusResult);

        if (!statusResult.CloudEnabled)
        {
            _logger.Value.LogWarning("WebPortalAccessor: cloud is not enabled");
            return null;
        }

        _cloudBackendAddress = statusResult.CloudUrl;

        return new CloudStatus(
            statusResult.CloudUrl,
            statusResult.Operations);
    }

    /// <summary>
    /// Never prompts for login and never throws for portal failures, only for cancellation. Unlike
    /// GetCloudStatus it leaves the cached backend address untouched on failure, so an earlier
    /// address survives.
    /// </summary>
    public async Task<CloudStatusResult> GetCloudStatusPassive(CancellationToken cancellationToken)
    {
        var webPortal = WebPortalService.Current;
        if (webPortal is null)
        {
            _logger.Value.LogWarning("WebPortalService is not available. Check '/PortalClientEnabled' startup argument");
            return CloudStatusResult.Unavailable;
        }

        var statusResult = await webPortal.CloudOperations.GetStatusAsync(cancellationToken);
        // Checked right after the call, so a cancelled token throws even when the call returned a
        // result or null.
        cancellationToken.ThrowIfCancellationRequested();

        if (statusResult is null)
        {
            _logger.Value.LogWarning("WebPortalAccessor: WebPortal cloud status unavailable");
            return CloudStatusResult.Unavailable;
        }

        // Cancellation is tested before login and success, so a cancelled request is never
        // reported as LoginRequired or Unavailable.
        if (IsCancellationFailure(statusResult))
        {
            throw new OperationCanceledException(cancellationToken);
        }

        if (statusResult.UserLoginRequired)
        {
            _logger.Value.LogInformation("WebPortalAccessor: WebPortal cloud status requires user login");
            return CloudStatusResult.LoginRequired;
        }

        if (!statusResult.IsSuccess())
        {
            _logger.Value.LogWarning(statusResult.Exception, "WebPortalAccessor: WebPortal cloud status request failed");
            return CloudStatusResult.Unavailable;
        }

        if (!statusResult.CloudEnabled)
        {
            _logger.Value.LogWarning("WebPortalAccessor: cloud is not enabled");
            return CloudStatusResult.Unavailable;
        }

        // Success alone is not trusted here: a missing URL or operation list counts as
        // unavailable.
        if (string.IsNullOrEmpty(statusResult.CloudUrl) || statusResult.Operations is null)
        {
            _logger.Value.LogWarning("WebPortalAccessor: WebPortal cloud status response is incomplete");
            return CloudStatusResult.Unavailable;
        }

        _cloudBackendAddress = statusResult.CloudUrl;

        return CloudStatusResult.Available(new CloudStatus(
            statusResult.CloudUrl,
            statusResult.Operations));
    }

    /// <summary>
    /// Creates a new cloud operation in the WebPortal backend.
    /// </summary>
    /// <param name="operationId">The unique identifier for the cloud operation to be created.</param>
    /// <param name="unitCount">The number of billing units associated with the cloud operation. Tied to the cost estimation of the operation.
    /// Use a very high number to get the absolute maximum expected cost.</param>
    /// <param name="useCaseId">The use case identifier associated with the cloud operation. Tied to the cost estimation of the operation.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains
    /// the unique identifier of the created cloud operation.</returns>
    /// <exception cref="InvalidOperationException">Thrown if the WebPortal client is not available.</exception>
    /// <exception cref="AuthenticationException">Thrown if the operation fails due to authentication issues, such as invalid or expired access
    /// tokens. The exception provides information about the faulted operation.</exception>
    public async Task<string> CreateOperation( string operationId, int unitCount, string useCaseId, CancellationToken cancellationToken)
    {
        var webPortal = WebPortalService.Current;
        if (webPortal is null)
        {
            _logger.Value.LogWarning("WebPortalService is not available. Check '/PortalClientEnabled' startup argument");
            throw new InvalidOperationException("WebPortalService is not available. Check '/PortalClientEnabled' startup argument");
        }

        AuthenticationException? exception;
        try
        {
            var result = await webPortal.CloudOperations.CreateOperationAsync(operationId, unitCount, "CloudRPC", useCaseId, "", cancellationToken);
            if (result.UserLoginRequired)
            {
                // try again after login
                if (await _loginUserOperation.RunAsync(cancellationToken))
                {
                    result = await webPortal.CloudOperations.CreateOperationAsync(operationId, unitCount, "CloudRPC", useCaseId, "", cancellationToken);
                }
            }
            if (result.IsSuccess())
            {
                // A successful result is taken to carry an operation id.
                return result.OperationUuid!;
            }

            // Order matters: a result that still needs login maps to UserLoginRequired even if it
            // also carries quota or HTTP status details. This covers a declined or failed login,
            // where the first result is kept.
            var faultCode = result switch
            {
                { UserLoginRequired: true } => CloudOperationFaultCode.UserLoginRequired,
                { QuotaExceeded: true } => CloudOperationFaultCode.QuotaExceeded,
                { Exception: Welnodor.WebPortalClient.Exceptions.FailedRequestException, StatusCode: System.Net.HttpStatusCode.Forbidden } => CloudOperationFaultCode.Forbidden,
                _ => CloudOperationFaultCode.Unspecified
            };
            _logger.Value.LogError(result.Exception, "starting operation failed: {FaultCode} httpStatusCode: {StatusCode}", faultCode, result.StatusCode);
            exception = new(operationId, "starting cloud operation failed", result.Exception)
            {
                UseCaseId = useCaseId,
                FaultCode = faultCode
            };
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.Value.LogError(ex, "error creating cloud operation");
            exception = new(operationId, "starting cloud operation failed", ex)
            {
                UseCaseId = useCaseId,
                FaultCode = CloudOperationFaultCode.ServiceUnavailable
            };
        }

        // The exception is built inside the try and thrown here, after it, so the generic catch
        // never rewraps it as ServiceUnavailable.
        throw exception;
    }

    /// <summary>
    /// Asynchronously retrieves the authentication information for the current user.
    /// </summary>
    /// <param name="cancellationToken">A token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the authentication information
    /// for the current user, or <see cref="AuthenticationInfo.Empty"/> if none is available.</returns>
    public async Task<AuthenticationInfo> GetCurrentAuthenticationInfo(CancellationToken cancellationToken)
    {
        var webPortal = WebPortalService.Current;
        if (webPortal is null)
        {
            _logger.Value.LogWarning("WebPortalService is not available. Check '/PortalClientEnabled' startup argument");
            return AuthenticationInfo.Empty;
        }

        var authInfo = await webPortal.GetAuthenticationInfoAsync();
        if (string.IsNullOrEmpty(authInfo?.AccessToken))
        {
            _logger.Value.LogWarning("Access token is not available. User login required.");
            if (await _loginUserOperation.RunAsync(cancellationToken))
            {  
                authInfo = await webPortal.GetAuthenticationInfoAsync();
                if (string.IsNullOrEmpty(authInfo?.AccessToken))
                {
                    _logger.Value.LogWarning("Access token is not available. even after login attempt.");
                } 
            }
            else
            {
                _logger.Value.LogWarning("loginuseroperation failed");
            }
        }

        // A result without an access token counts as no login, even when other fields are present.
        return string.IsNullOrEmpty(authInfo?.AccessToken) ? AuthenticationInfo.Empty : AuthenticationInfo.FromPortalInfo(authInfo);
    }

    /// <summary>
    /// Asynchronously retrieves the authentication information for the currently logged-in user without issuing login prompts.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result contains the authentication information
    /// for the currently logged-in user, if any; otherwise, <see cref="AuthenticationInfo.Empty"/>.</returns>
    public async Task<AuthenticationInfo> GetCurrentAuthenticationInfoPassive()
    {
        var webPortal = WebPortalService.Current;
        if (webPortal is null)
        {
            _logger.Value.LogWarning("WebPortalService is not available. Check '/PortalClientEnabled' startup argument");
            return AuthenticationInfo.Empty;
        }

        var authInfo = await webPortal.GetAuthenticationInfoAsync();
        // No login prompt here; a missing token just yields Empty.
        if (string.IsNullOrEmpty(authInfo?.AccessToken))
        {
            _logger.Value.LogWarning("Access token is not available. User login required.");
            return AuthenticationInfo.Empty;
        }

        return AuthenticationInfo.FromPortalInfo(authInfo);
    }

    /// <summary>
    /// Gets the current user's total credits.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The total credits for current user where the account was already logged in.</returns>
    public async Task<OpResult<double>> GetUserTotalCreditsAsync(CancellationToken cancellationToken)
    {
        var webPortal = WebPortalService.Current;
        if (webPortal is null)
        {
            _logger.Value.LogWarning("WebPortalService is not available. Check '/PortalClientEnabled' startup argument");
            return OpResult.FromError<double>("WebPortalService is not available. Check '/PortalClientEnabled' startup argument");
        }

        var opResult = await webPortal.CloudOperations.GetTotalCreditsAsync(cancellationToken);
        // Error precedence: the result's exception, then its additional message, then a generic
        // text.
        return opResult.IsSuccess() ? OpResult.FromSuccess(opResult.TotalCredits) : OpResult.FromError<double>(
            opResult.HasException ? opResult.Exception!
            : opResult.HasErrorReportingAdditionalMessage ? new Exception(opResult.ErrorReportingAdditionalMessage!) : new Exception("Failed to get total credits"));
    }

    /// <summary>
    /// Gets the current user's total credits with failure sentinel.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The total credits for current user where the account was already logged in or a null reference in any other case.</returns>
    public async Task<double?> GetUserTotalCreditsWithFailureSentinelAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The key includes the login user hash, so a change of account reads a separate entry.
            // Success and failure use separate lifetimes.
            var totalCredits = await _cache.Value.GetWithFailureSentinelAsync<double>(
                "WebPortalAccessor.User.TotalCredits." + ErrorReporting.GetMetaData("WebPortalClient.LoginUserHash"),
                async ct =>
                {
                    var opResult = await GetUserTotalCreditsAsync(ct).ConfigureAwait(false);
                    if (!opResult.Success)
                    {
                        // Turns a failed result into an exception so the factory fails instead of
                        // returning a value.
                        opResult.ThrowFirstError();
                    }

                    return opResult.Result;
                },
                Config.ApplicationSettings.WebportalClientTotalCreditsTTLOnSuccess,
                Config.ApplicationSettings.WebportalClientTotalCreditsTTLOnFailure,
                default).ConfigureAwait(false);
            return totalCredits;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Ensures that the event subscription to the active <see cref="WebPortalService"/> is properly configured for
    /// authentication state changes.
    /// </summary>
    /// <remarks>
    /// Unregisters and re-registers event handlers if the active WebPortalService instance changes.<br/>
    /// This is important, because on logout, the WebPortalService is resetted and the event source is no longer valid.
    /// But we want to keep providing consumers with authentication state change events.
    /// </remarks>
    private void EnsureAuthenticationStateEventSubscription()
    {
        var webPortal = WebPortalService.Current;
        // With no current service, any existing subscription is kept as it is.
        if (webPortal is null || ReferenceEquals(_authenticationStateEventSource, webPortal))
        {
            return;
        }

        RemoveAuthenticationStateEventSubscription();

        webPortal.AccountLoggedIn += OnAuthenticationStateChanged;
        webPortal.AccountLoggedOut += OnAuthenticationStateChanged;
        _authenticationStateEventSource = webPortal;
    }

    private void RemoveAuthenticationStateEventSubscription()
    {
        if (_authenticationStateEventSource is null)
        {
            return;
        }

        _authenticationStateEventSource.AccountLoggedIn -= OnAuthenticationStateChanged;
        _authenticationStateEventSource.AccountLoggedOut -= OnAuthenticationStateChanged;
        _authenticationStateEventSource = null;
    }

    private void OnAuthenticationStateChanged(object? sender, EventArgs e)
    {
        // Forwards with this accessor as sender, so consumers never see which service instance
        // raised it.
        _authenticationStateChanged?.Invoke(this, EventArgs.Empty);
    }

    private async Task<bool> ForceLogin(CancellationToken cancellationToken)
    {
        var webPortal = WebPortalService.Current;
        if (webPortal is null)
        {
            _logger.Value.LogWarning("WebPortalService is not available. Check '/PortalClientEnabled' startup argument");
            return false;
        }

        _logger.Value.LogInformation("WebPortalAccessor: user login required. Proceeding with login...");
        // The cancellation token is not passed on, so cancelling does not stop a login prompt
        // already shown.
        var loginSuccess = await webPortal.LoginUserAsync(null, null, true, true, true, null);

        if (loginSuccess)
        {
            _logger.Value.LogInformation("WebPortalAccessor: user login succeeded");
            return true;
        }

        _logger.Value.LogWarning("WebPortalAccessor: user login failed");
        // Shown on every failed login, in addition to the false result.
        DentalConfig.SolverenNotificationWithRelationToOnlinePortals.Show("AIDesign.CloudFeaturesNotLoggedInCorrectly", "AIDesign.LoginFailed.Title", System.Windows.MessageBoxImage.Error, true, "AIFeatures.CloudFeaturesNotLoggedInCorrectly");
        return false;
    }

    private static void EnsureSuccessfulStatusResult(Welnodor.WebPortalClient.Models.CloudOperationStatusResult result)
    {
        if (result.IsSuccess())
        {
            return;
        }

        var faultCode = result switch
        {
            { UserLoginRequired: true } => CloudOperationFaultCode.UserLoginRequired,
            { HasException: true } when result.Exception.FindInExceptionGraph(e => e.Message.Contains("access token", StringComparison.OrdinalIgnoreCase)) is not null => CloudOperationFaultCode.InvalidAccessToken,
            _ => CloudOperationFaultCode.Unspecified
        };

        // Empty operation and use case ids, since a status query belongs to no operation.
        throw new AuthenticationException("", "invalid cloud operation status", result.Exception)
        {
            UseCaseId = "",
            FaultCode = faultCode
        };
    }

    private static bool IsCancellationFailure(Welnodor.WebPortalClient.Models.CloudOperationStatusResult result)
    {
        // A cancellation may show up as a flag or only as an exception somewhere in the result.
        return result.IsCancelled || result.Exception.IsOperationCancelledExceptionOrSimilarCause();
    }
}

static class WebPortal
{
    extension(Welnodor.WebPortalClient.Models.CloudOperationInfo info)
    {
        // Negative seconds clamp to zero, zero means no estimate and yields null, otherwise
        // seconds convert directly, e.g. 90 gives 00:01:30.
        public TimeSpan? ExpectedDurationTimeSpan => info.ExpectedDuration switch
        {
            < 0 => TimeSpan.Zero,
            0 => null, // Operation without expected duration
            var sec => TimeSpan.FromSeconds(sec)
        };
    }
}
