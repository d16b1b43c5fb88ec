/*
 * Tracks whether the cloud AI features can be reached and exposes the status, throughput, names of
 * online operations and a formatted credit balance to a WPF view. OnActivate creates a
 * cancellation source, subscribes to authentication and network events and starts a timer. Each of
 * these triggers CheckCloudConnectivity, which runs one check at a time through a single-slot
 * semaphore, asks a newly created design provider for availability, maps the answer to
 * AIFeaturesStatus and applies it on the UI dispatcher. OnDispose removes the subscriptions and
 * cancels running checks, and the cancellation source is disposed only once the semaphore is free.
 * Setting Status also rebuilds the credit text, which is rebuilt as well whenever the credits
 * service reports a change.
 */
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DentalConfig;
using DentalConfig.Utils.Threading.Tasks;
using SylaNex.AIFeatures.CloudOperations.Availability;
using DentalServices;
using DentalServices.Remote;
using welnodor.Maintenance;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.ViewModels;

public class AIFeaturesStatusViewModel : ViewModelBase, IActivateAware, IDisposeAware
{
    /// <summary>
    /// Used as both the first delay and the repeat period of the timer; read once, in seconds, from
    /// the settings.
    /// </summary>
    private readonly TimeSpan                       _checkInterval;
    /// <summary>
    /// Called once per check, so every check works with its own provider instance.
    /// </summary>
    private readonly Func<IAIDesignProvider>        _designProviderFactory;
    private readonly CloudOperations.WebPortalAccessor _webPortalAccessor;
    private readonly ILogger                        _logger;
    private readonly RelayCommand                   _goToMyWelnodorCredits;

    private Timer? _timer;
    /// <summary>
    /// Null means inactive. Each check captures this instance at its start, and
    /// UpdateStatusOnUiThread compares it by reference, so results from an earlier activation are
    /// dropped.
    /// </summary>
    private CancellationTokenSource? _activationCancellation;
    
    private AIFeaturesStatus _status;
    private ThroughputMeasurement _cloudThroughput = ThroughputMeasurement.Empty;
    private IReadOnlyCollection<string> _operationsOnline = Array.Empty<string>();
    /// <summary>
    /// Together with _triedOnlineCheckOnce, makes sure the first-check and first-online statistics
    /// are logged once per view model; neither flag is ever reset, so they persist across
    /// re-activations.
    /// </summary>
    private bool _wasOnlineOnce;
    private bool _triedOnlineCheckOnce;
    /// <summary>
    /// Allows at most one connectivity check at a time. It is also awaited before the cancellation
    /// source is disposed, so a running check never uses a disposed token.
    /// </summary>
    private readonly SemaphoreSlim _checkGuard = new(1, 1);

    internal AIFeaturesStatusViewModel(
        Func<IAIDesignProvider> designProviderFactory, 
        CloudOperations.WebPortalAccessor webPortalAccessor, 
        ApplicationSettingsDB settings,
        ILogger logger)
    {
        _designProviderFactory = designProviderFactory;
        _webPortalAccessor = webPortalAccessor ?? throw new ArgumentNullException(nameof(webPortalAccessor));
        // For example, a setting of 30 makes the timer fire every 30 seconds.
        _checkInterval = TimeSpan.FromSeconds(settings.AIDesignCheckingFeaturesOnlineIntervalInSeconds);
        _logger = logger;
        // Environment stays null for the Production backend (case-insensitive), so a name is
        // exposed only for other backends.
        if (!string.Equals(AIDesignFacade.CloudBackendEnvironment , "Production", StringComparison.OrdinalIgnoreCase))
        {
            Environment = AIDesignFacade.CloudBackendEnvironment;
        }

        _goToMyWelnodorCredits = new RelayCommand(this.GoToMyWelnodorCredits, this.CanGoToMyWelnodorCredits);
    }

    public string? Environment { get; }

    public AIFeaturesStatus Status
    {
        get => _status;
        private set
        {
            // IsOnline is derived from Status, so it is raised by hand here; the credit text
            // depends on IsOnline, so it is rebuilt after every status change.
            Set(() => Status, ref _status, value);
            RaisePropertyChanged(nameof(IsOnline));
            UpdateCreditsTextOnUiThread();
        }
    }
    
    public bool IsOnline => IsOnlineStatus(Status);

    public ThroughputMeasurement Throughput
    {
        get => _cloudThroughput;
        private set => Set(() => Throughput, ref _cloudThroughput, value);
    }

    public IReadOnlyCollection<string> OperationsOnline
    {
        get => _operationsOnline;
        private set => Set(() => OperationsOnline, ref _operationsOnline, value);
    }

    /// <summary>
    /// A second activation returns at once, so events are never subscribed twice and no second
    /// timer is created.
    /// </summary>
    public void OnActivate()
    {
        if (_activationCancellation != null)
        {
            return;
        }

        _activationCancellation = new CancellationTokenSource();
        
        // OnDispose disposes the credits service and sets it to null, so each activation gets a
        // new one.
        if (CreditsService == null)
        {
            CreditsService = new RemoteCreditsService();
            CreditsService.TotalCreditsChanged += CreditsService_TotalCreditsChanged;
        }

        _webPortalAccessor.AuthenticationStateChanged += OnAuthenticationStateChanged;
        NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
        NetworkChange.NetworkAddressChanged += OnNetworkChanged;

        // Timer ticks pass skipWhenLoginRequired, so polling pauses while a login is needed until
        // an authentication change triggers a check. The immediate check waits for any running
        // check instead of being dropped.
        _timer = new Timer(_ => this.CheckCloudConnectivity(skipWhenLoginRequired: true).Forget("AIFeaturesStatusViewModel"), null, _checkInterval, _checkInterval);
        this.CheckCloudConnectivity(waitForCurrentCheck: true).Forget("AIFeaturesStatusViewModel");
    }

    /// <summary>
    /// Does nothing unless active. It clears the field before cancelling, so a check that starts
    /// from here on, or one waiting to apply its result, sees the instance as inactive.
    /// </summary>
    public void OnDispose()
    {
        var cancellation = _activationCancellation;
        if (cancellation == null)
        {
            return;
        }

        _activationCancellation = null;
        cancellation.Cancel();
        _timer?.Dispose();
        _timer = null;
        _webPortalAccessor.AuthenticationStateChanged -= OnAuthenticationStateChanged;
        NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
        NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
        
        if (CreditsService != null)
        {
            CreditsService.TotalCreditsChanged -= CreditsService_TotalCreditsChanged;
            CreditsService.Dispose();
            CreditsService = null;
        }
        
        // Not awaited: the token source is disposed once any running check has released the
        // semaphore.
        DisposeActivationCancellation(cancellation);
    }

    /// <summary>
    /// With the default waitForCurrentCheck of false, the call finishes at once without checking if
    /// another check is already running.
    /// </summary>
    internal Task RequestCloudConnectivityCheck(bool waitForCurrentCheck = false) =>
        this.CheckCloudConnectivity(waitForCurrentCheck);

    /// <summary>
    /// When waitForCurrentCheck is set, the call queues behind a running check; otherwise it is
    /// dropped. The status read before the check is compared in finally with the status afterwards,
    /// to decide whether statistics are logged.
    /// </summary>
    private async Task CheckCloudConnectivity(bool waitForCurrentCheck = false, bool skipWhenLoginRequired = false)
    {
        var activationCancellation = _activationCancellation;
        // A fast exit before the semaphore is taken; the login test is repeated after the wait
        // because Status may change while the call waits.
        if (activationCancellation == null || (skipWhenLoginRequired && Status == AIFeaturesStatus.LoginRequired))
        {
            return;
        }

        var cancellationToken = activationCancellation.Token;
        var entered = false;
        // Stays null when the check ends before reading the status, so finally logs nothing for
        // skipped checks.
        AIFeaturesStatus? statusBeforeCheck = null;
        
        try
        {
            if (waitForCurrentCheck)
            {
                await _checkGuard.WaitAsync(cancellationToken).ConfigureAwait(false);
                entered = true;
            }
            else
            {
                // A timeout of 0 tries the semaphore without waiting and returns false if another
                // check holds it.
                entered = await _checkGuard.WaitAsync(0, cancellationToken).ConfigureAwait(false);
                if (!entered)
                {
                    return;
                }
            }

            if (skipWhenLoginRequired && Status == AIFeaturesStatus.LoginRequired)
            {
                return;
            }

            var statusOld = _status;
            statusBeforeCheck = statusOld;

            var client = _designProviderFactory();
            try
            {
                if (!_triedOnlineCheckOnce)
                {
                    _triedOnlineCheckOnce = true;
                    ErrorReporting.AddSessionEvent("AIDesign.ConnectionStatusFirstCheckStarted");
                    SolverenAppInfo.StatisticsLogUsage("AIDesign.ConnectionStatusFirstCheckStarted");
                    _logger.LogDebug("Cloud connectivity check for first time");
                }
                
                var online = await client.CheckCloudAvailability(cancellationToken).ConfigureAwait(false);
                // Any status not named here, once its operation list is empty, maps to
                // OnlineEmpty; otherwise it maps to Online. For example, an available backend with
                // no operations gives OnlineEmpty.
                var status = online.Status switch
                {
                    CloudAvailabilityStatus.LoginRequired => AIFeaturesStatus.LoginRequired,
                    CloudAvailabilityStatus.Unknown => AIFeaturesStatus.Unknown,
                    CloudAvailabilityStatus.Unavailable => AIFeaturesStatus.Offline,
                    _ when online.OperationsOnline.Count == 0 => AIFeaturesStatus.OnlineEmpty,
                    _ => AIFeaturesStatus.Online
                };
                if (status != statusOld)
                {
                    _logger.LogDebug("Cloud connectivity check - changed status:\n{Status} changed", status);
                }

                if (IsOnlineStatus(status))
                {
                    if (!_wasOnlineOnce)
                    {
                        _logger.LogDebug("Cloud connectivity check - Online For First Time");
                        SolverenAppInfo.StatisticsLogUsage("AIDesign.ConnectionStatusOnlineForFirstTime");
                        _wasOnlineOnce = true;
                    }
                    _logger.LogDebug("Cloud connectivity check - throughput to the cloud:\n{Throughput}", online.Throughput);
                    _logger.LogDebug("Cloud connectivity check - operations online:\n{OperationsOnline}",
                        string.Join('\n', online.OperationsOnline));
                }

                // Awaited so that _status already holds the new value when finally compares it
                // with statusBeforeCheck.
                await UpdateStatusOnUiThread(activationCancellation, status, online.Throughput, online.OperationsOnline)
                    .ConfigureAwait(false);
                // The credit refresh runs only for full Online, not for OnlineEmpty, and is not
                // awaited.
                if (status == AIFeaturesStatus.Online)
                {
                    CreditsService?.RefreshTotalCreditsAsync(forceUpdate: true, "Backend CheckConnectivity").Forget("CreditsServiceFromBackendCheckConnectivity");
                }
            }
            catch (OperationCanceledException) when (activationCancellation.IsCancellationRequested)
            {
            }
            catch (Exception exc)
            {
                // Any other failure, including a cancellation that did not come from deactivation,
                // is shown as Offline with empty throughput and an empty operation list.
                _logger.LogWarning(exc, "error checking cloud connectivity");
                await UpdateStatusOnUiThread(activationCancellation, AIFeaturesStatus.Offline, ThroughputMeasurement.Empty,
                    Array.Empty<string>()).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (activationCancellation.IsCancellationRequested)
        {
            // Reached when deactivation cancels the wait on the semaphore.
            return;
        }
        finally
        {
            // If the view model was deactivated, UpdateStatusOnUiThread skips the update, _status
            // keeps its value and no change is logged.
            if (statusBeforeCheck is { } statusOld && statusOld != _status)
            {
                LogStatusChangeStatistics(statusOld, _status);
            }

            // Only a call that actually acquired the semaphore may release it; a dropped
            // non-waiting call never entered.
            if (entered)
            {
                _checkGuard.Release();
            }
        }
    }

    /// <summary>
    /// OnlineEmpty counts as online, so IsOnline and the online statistics treat both values alike.
    /// </summary>
    private static bool IsOnlineStatus(AIFeaturesStatus status) =>
        status is AIFeaturesStatus.Online or AIFeaturesStatus.OnlineEmpty;

    /// <summary>
    /// For example, a change from Offline to OnlineEmpty logs ConnectionStatusChanged,
    /// ConnectionStatusChangedTo_OnlineEmpty, ConnectionStatusChangedFrom_Offline_To_OnlineEmpty
    /// and the session event, and then ConnectionStatusOnline because the old status was not
    /// online. A change from Online to OnlineEmpty logs neither of the last two.
    /// </summary>
    private static void LogStatusChangeStatistics(AIFeaturesStatus statusOld, AIFeaturesStatus statusNew)
    {
        SolverenAppInfo.StatisticsLogUsage("AIDesign.ConnectionStatusChanged");
        SolverenAppInfo.StatisticsLogUsage($"AIDesign.ConnectionStatusChangedTo_{statusNew}");
        SolverenAppInfo.StatisticsLogUsage($"AIDesign.ConnectionStatusChangedFrom_{statusOld}_To_{statusNew}");
        ErrorReporting.AddSessionEvent($"AIDesign.ConnectionStatusChanged(From={statusOld}, To={statusNew})");

        if (!IsOnlineStatus(statusNew))
        {
            SolverenAppInfo.StatisticsLogUsage("AIDesign.ConnectionStatusOfflineOrUnavailable");
        }
        else if (!IsOnlineStatus(statusOld))
        {
            SolverenAppInfo.StatisticsLogUsage("AIDesign.ConnectionStatusOnline");
        }
    }

    /// <summary>
    /// Waits for the semaphore so that a check still running finishes with its token before the
    /// token is disposed.
    /// </summary>
    private async Task DisposeActivationCancellation(CancellationTokenSource cancellation)
    {
        await _checkGuard.WaitAsync().ConfigureAwait(false);
        try
        {
            cancellation.Dispose();
        }
        finally
        {
            _checkGuard.Release();
        }
    }

    private async Task UpdateStatusOnUiThread(
        CancellationTokenSource activationCancellation,
        AIFeaturesStatus status,
        ThroughputMeasurement throughput,
        IReadOnlyCollection<string> operationsOnline) 
    {
        // Drops the result if the view model was deactivated or reactivated after this check
        // captured its cancellation source.
        void Do() 
        {
            if (!ReferenceEquals(_activationCancellation, activationCancellation) || activationCancellation.IsCancellationRequested)
            {
                return;
            }

            Status = status;
            Throughput = throughput;
            OperationsOnline = operationsOnline;
        }

        var dispatcher = Application.Current?.Dispatcher;
        
        // With no WPF application, or when already on the UI thread, the update runs at once.
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            Do();
        }
        else
        {
            // Awaited so that the caller resumes only after the properties have been set.
            await dispatcher.InvokeAsync(Do);
        }
    }

    private void OnAuthenticationStateChanged(object? sender, EventArgs e)
    {
        // An authentication change waits for any running check, so the new login state is always
        // checked and not dropped.
        this.CheckCloudConnectivity(waitForCurrentCheck: true).Forget("AIFeaturesStatusViewModel");
    }

    private void OnNetworkChanged(object? sender, EventArgs e)
    {
        // A network change is dropped if a check is already running.
        this.CheckCloudConnectivity().Forget("AIFeaturesStatusViewModel");
    }

    public ICreditsService? CreditsService { get; private set; }
    /// <summary>
    /// NaN when no credits service exists; UpdateCreditsTextOnUiThread treats NaN as nothing to
    /// show.
    /// </summary>
    public double TotalCredits => CreditsService?.TotalCredits ?? double.NaN;

    public event EventHandler<EventArgs>? TotalCreditsChanged;
    public Task TotalCreditsRefreshAsync(bool forceUpdate, string reason)
    {
        if (CreditsService == null)
        {
            return Task.CompletedTask;
        }
        return CreditsService.RefreshTotalCreditsAsync(forceUpdate, reason);
    }
    public void TotalCreditsRefreshSoon(string reason)
    {
        if (CreditsService == null)
        {
            return;
        }
        CreditsService.RefreshTotalCreditsAsyncSoon(reason);
    }

    private void CreditsService_TotalCreditsChanged(object? sender, EventArgs e)
    {
        TotalCreditsChanged?.Invoke(this, e);
        UpdateCreditsTextOnUiThread();
    }

    /// <summary>
    /// When called off the UI thread it posts itself to the dispatcher and returns; with no
    /// application it does nothing and leaves the old text.
    /// </summary>
    private void UpdateCreditsTextOnUiThread()
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null)
        {
            return;
        }

        if (!dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(UpdateCreditsTextOnUiThread, Array.Empty<object>());
            return;
        }
        
        var credits = CreditsService?.TotalCredits ?? double.NaN;
        // Credits are shown only while online, when the setting allows it and when the balance is
        // known (not NaN).
        if (IsOnline &&
            Config.ApplicationSettings.CloudBackendConnectivityTotalCreditsShow &&
            double.IsNaN(credits) == false)
        {
            var portalUrl = Welnodor.WebPortalClient.WebPortalService.Current?.WebPortalBaseUri;
            var portalLink = DentalConfig.ConfigBase.Translation.StringFormat(
                "DentalServices.CloudBackendStatusView.TotalCredits.InfoWithURL", portalUrl);
            // The setting gives the number of decimals, for example 1 turns 7.26 into "7.3".
            var creditsRounded = credits.ToString($"F{Config.ApplicationSettings.CloudBackendConnectivityTotalCreditsShowDigits}");
            // This branch is tested first, so a balance at or under the minimum shows the
            // below-minimum label even when the later conditions would also match.
            if (credits <= Config.ApplicationSettings.CloudBackendConnectivityTotalCreditsShowMin)
            {
                TotalCreditsText = DentalConfig.ConfigBase.Translation["DentalServices.CloudBackendStatusView.TotalCredits.LabelBelowMin"];
                TotalCreditsTextToolTip = DentalConfig.ConfigBase.Translation.StringFormat(
                    "DentalServices.CloudBackendStatusView.TotalCredits.LabelBelowMin.ToolTip", portalLink);
            }
            else if ((Config.ApplicationSettings.CloudBackendConnectivityTotalCreditsShowDigits <= 0) && credits < 1)
            {
                var valueOrLt = credits.ToString("F2"); 
                TotalCreditsText = 
                    DentalConfig.ConfigBase.Translation.StringFormat(
                        "DentalServices.CloudBackendStatusView.TotalCredits.Label", "<1");
                TotalCreditsTextToolTip = DentalConfig.ConfigBase.Translation.StringFormat(
                    "DentalServices.CloudBackendStatusView.TotalCredits.Label.ToolTip", valueOrLt, portalLink);
            }
            else if (credits >= Config.ApplicationSettings.CloudBackendConnectivityTotalCreditsShowMax)
            {
                TotalCreditsText = DentalConfig.ConfigBase.Translation.StringFormat(
                    "DentalServices.CloudBackendStatusView.TotalCredits.LabelAboveMax", Config.ApplicationSettings.CloudBackendConnectivityTotalCreditsShowMax.ToString("F0"));
                TotalCreditsTextToolTip = DentalConfig.ConfigBase.Translation.StringFormat(
                    "DentalServices.CloudBackendStatusView.TotalCredits.Label.ToolTip", creditsRounded,
                    portalLink);
            }
            else
            {
                TotalCreditsText = DentalConfig.ConfigBase.Translation.StringFormat(
                    "DentalServices.CloudBackendStatusView.TotalCredits.Label", creditsRounded);
                TotalCreditsTextToolTip = DentalConfig.ConfigBase.Translation.StringFormat(
                    "DentalServices.CloudBackendStatusView.TotalCredits.Label.ToolTip", creditsRounded, portalLink);
            }
        }
        else
        {
            TotalCreditsText = null;
            TotalCreditsTextToolTip = null;
        }
        // These are plain auto-properties, so change notification is raised here by hand after
        // every rebuild, including when they are cleared.
        RaisePropertyChanged(nameof(TotalCreditsText));
        RaisePropertyChanged(nameof(TotalCreditsTextToolTip));
    }

    public string? TotalCreditsText { get; set; }
    public string? TotalCreditsTextToolTip { get; set; }

    public ICommand GoToMyWelnodorCreditsCommand => this._goToMyWelnodorCredits;
    /// <summary>
    /// Checks CanExecute again because the command may be executed without a prior CanExecute
    /// query.
    /// </summary>
    private void GoToMyWelnodorCredits()
    {
        if (!this.CanGoToMyWelnodorCredits())
        {
            return;
        }

        SolverenAppInfo.StatisticsLogUsage("AIDesign.GoToCredits");
        var checkData = ErrorReporting.GetMetaData("CheckData");
        // Current was non-null when CanGoToMyWelnodorCredits returned true just above.
        Welnodor.WebPortalClient.WebPortalService.Current.OpenAccountProfileInDefaultBrowser(
            "GoToCredits", "GoToCredits", "", checkData!, "");
    }
    
    /// <summary>
    /// Requires both the clickable setting and a current portal service that can open the account
    /// profile.
    /// </summary>
    private bool CanGoToMyWelnodorCredits()
    {
        if (!Config.ApplicationSettings.CloudBackendConnectivityTotalCreditsShowClickableToWeb)
        {
            return false;
        }   
        
        return Welnodor.WebPortalClient.WebPortalService.Current?.CanOpenAccountProfileInDefaultBrowser() ?? false;
    }

    /// <summary>
    /// OnlineEmpty means reachable but with no operations online; LoginRequired also pauses the
    /// timer's polling.
    /// </summary>
    public enum AIFeaturesStatus
    {
        Unknown,
        Online,
        Offline,
        OnlineEmpty,
        LoginRequired,
    }
}
