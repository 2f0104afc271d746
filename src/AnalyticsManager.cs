/*
 * Starts analytics and API authorization once the platform layer is ready, and restarts them when
 * the player ID changes. Update calls TryToInitialize every frame; it does nothing until
 * ReadyToInitialize sees both dependencies mapped, a platform that has tried to initialize, and
 * either a player ID or a platform that needs none. The _initialized flag limits it to one run. A
 * player ID event tears analytics down and retries at once, and the per-frame retry covers a
 * platform that is not ready yet. Initialization sets the static User first, and the authorization
 * data then reads it.
 */
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Logging;
using UnityEngine;

public class AnalyticsManager : MonoBehaviour, global::IClient {
    /// <summary>
    /// Keeps TryToInitialize to a single run until TryToUnInitialize clears it.
    /// </summary>
    private bool _initialized;
    private SaveManager _saveManager;
    private IPlatformServices _platformServices;
    public static ApiAuthorizationData ApiAuthorizationData { get; private set; }
    public static AnalyticsUser User { get; private set; }

    private void Start() {
        // The first player ID and any later change both go through the same reset-and-retry
        // handler.
        AppManager.PlatformServices.PlayerIDChanged += HandleUserIdChanged;
        AppManager.PlatformServices.PlayerIDInitialized += HandleUserIdChanged;
        DepInjector.AddClient(this);
    }

    private void OnDestroy() {
        AppManager.PlatformServices.PlayerIDChanged -= HandleUserIdChanged;
        AppManager.PlatformServices.PlayerIDInitialized -= HandleUserIdChanged;
        DepInjector.Remove<AnalyticsManager>(this);
    }

    private void Update() {
        TryToInitialize();
        LansaLix.Analytics.Analytics.Update();
    }

    public void NewProviderAvailable(IProvider newProvider) {
        DepInjector.MapProvider(newProvider, ref _saveManager);
        DepInjector.MapProvider(newProvider, ref _platformServices);
    }

    public void NewProviderFullyInstalled(IProvider newProvider) { }

    public void ProviderRemoved(IProvider removeProvider) { }

    private bool ReadyToInitialize() {
        // Example: a platform that has tried to initialize, has no player ID yet and needs one for
        // play returns false here, so Update keeps retrying until the ID arrives.
        if ((LansaLix.Analytics.Analytics.IsNone() || !LansaLix.Analytics.Analytics.Initialized) && _saveManager != null && _platformServices != null && _platformServices.PlatformHasEverTriedToInitialize())
            return _platformServices.HasPlayerID() || !_platformServices.IsPlayerIDNeededForPlay();

        return false;
    }

    private void TryToInitialize() {
        if (_initialized || !ReadyToInitialize())
            return;

        InitializeAnalytics();
        InitializeApiAuthorization();
        _initialized = true;
    }

    private void TryToUnInitialize() {
        if (!_initialized)
            return;

        UnInitializeAnalytics();
        _initialized = false;
    }

    private void HandleUserIdChanged() {
        TryToUnInitialize();
        TryToInitialize();
    }

    private void InitializeAnalytics() {
        User = new AnalyticsUser(_platformServices.GetPlayerUniquePlatformID(), _platformServices.GetPlayerDisplayName());
        Log.Info(LogGroups.Analytics, "Analytics Init: User Id: " + User.UserId + ", User name: " + User.FriendlyName, LogOptions.None);
        // When the platform says analytics should not be sent, the library is put in its none mode
        // and no common properties are set.
        if (!IncludeAnalyticsTracking()) {
            LansaLix.Analytics.Analytics.InitNone();
        } else {
            LansaLix.Analytics.Analytics.Init();
            AnalyticsEvent.CommonProperties commonProperties = default(AnalyticsEvent.CommonProperties);
            commonProperties.producerType = AnalyticsEvent.ProducerType.Client;
            commonProperties.buildNumber = AppManager.BuildNumber;
            commonProperties.producerId = User.UserId;

            LansaLix.Analytics.Analytics.SetCommonProperties(commonProperties);
        }
    }

    private void UnInitializeAnalytics() {
        User = new AnalyticsUser();
        LansaLix.Analytics.Analytics.InitNone();
    }

    private void InitializeApiAuthorization() {
        if (_platformServices.SupportsFeature(PlatformFeature.AuthTickets)) {
            // A failed ticket request still leads to a token request, just without a ticket.
            _platformServices.GetAuthSessionTicket(encodedTicket => GetAuthorizationToken(encodedTicket), delegate(string result) {
                Log.Error(LogGroups.Network, "Getting session auth ticket failed: " + result + "! Requesting auth token without session auth ticket.");
                GetAuthorizationToken();
            });
        } else
            GetAuthorizationToken();
    }

    private void GetAuthorizationToken(string sessionTicket = null) {
        // sessionTicket is null when the platform lacks auth tickets or the ticket request failed.
        // User must already have been set by InitializeAnalytics.
        ApiAuthorizationData = new ApiAuthorizationData(_platformServices.GetAuthorizationPlatformName(), User.UserId, User.FriendlyName, AppManager.EnvironmentConfig.ApiKey, sessionTicket, AppManager.BuildNumber);
        // The boot event is tracked only from inside the token callback.
        TitanAuthorization.GetAuthorizationToken(false, _ => LansaLix.Analytics.Analytics.Track(new AnalyticsEvent.BootEvent()), null);
    }

    private bool IncludeAnalyticsTracking() {
        return _platformServices.ShouldSendAnalytics();
    }
}

/// <summary>
/// Its default value has null UserId and FriendlyName; UnInitializeAnalytics resets User to that
/// value.
/// </summary>
public struct AnalyticsUser {
    public string UserId {
        get;
    }
    public string FriendlyName {
        get;
    }

    public AnalyticsUser(string userId, string friendlyName) {
        UserId = userId;
        FriendlyName = friendlyName;
    }
}
