/*
 * Keeps the device registration (device id and auth token), the player id and the linked platform
 * logins, and drives login against the Facebook, Game Center and Play Game Services helpers and
 * the game server. The constructor loads this state from PlayerPrefs, or migrates it from a file,
 * and PersistIds rewrites it after each change. Only one AuthenticationFlow is current at a time.
 * RestartAuthentication either registers the device or starts a StandardAuthenticationFlow, which
 * can hand over to a link, choice or switch flow by calling StartAutheticationFlow again. Flows
 * finish through AuthFlowCompleted or AuthFlowEnded, which clear the current flow and raise
 * ConnectionStateChanged. Callbacks from a flow that has been replaced or cleared are dropped by
 * NotActive.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Support;
using JetBrains.Annotations;
using UnityEngine;

namespace Connection
{
    /// <summary>
    /// Holds mutable login state and is reached through SingletonManager.AccountManager, which each
    /// AuthenticationFlow reads when it is constructed.
    /// </summary>
    public class AccountManager
    {
        // keys used in JsonObject for device ID, AuthToken, PlayerId etc.
        private const string DeviceIdKey = "deviceId";
        private const string PlayerIdKey = "playerId";
        private const string AuthTokenKey = "authToken";
        /// <summary>
        /// The entry under this key holds the serialized LinkedPlatformIds. PersistIds writes it,
        /// together with the player id, only while the account is linked.
        /// </summary>
        private const string LoginsKey = "platformIds";

        // old id settings
        private const string IdSettingsKey = "device_id";

        // Local device ID and auth token.
        public string DeviceId { get; private set; }
        /// <summary>
        /// Private because only the flows read it: AccountLinkFlow passes it back unchanged, since
        /// linking keeps the same player. It is persisted only while linked, so after a restart it
        /// can be restored only if logins were saved too.
        /// </summary>
        private string PlayerId { get; set; }
        public string AuthToken { get; private set; }

        // Linked, current login on other devices. May be different from CurrentLogin (which is the local login). Always
        // ordered by platform so that SequenceEqual can be used to accurately compare for different ordering.
        public ReadOnlyCollection<PlatformId> LinkedPlatformIds { get; private set; }

        // Helper properties.
        public bool IsRegistered { get { return DeviceId != null && AuthToken != null; } }
        /// <summary>
        /// Requires LinkedPlatformIds to be non-null, which is why the constructor calls SetLogins
        /// before anything reads this.
        /// </summary>
        public bool IsLinked { get { return LinkedPlatformIds.Count > 0; } }

        /// <summary>
        /// Mirrors the platform names of LinkedPlatformIds so that IsLinkedToPlatform is a set
        /// lookup. SetLogins rebuilds it every time, so it never holds a platform that is no longer
        /// linked.
        /// </summary>
        private readonly HashSet<string> linkedPlatforms = new HashSet<string>();

        /// <summary>
        /// Replaces the whole linked list, never merging with it. OrderBy is stable, so two entries
        /// with the same platform keep their relative order. For example, the input [GameCenter,
        /// Facebook] is stored as [Facebook, GameCenter].
        /// </summary>
        private void SetLogins([NotNull] IList<PlatformId> newLogins)
        {
            // sort by platform to make comparison easier
            var sortedLogins = new List<PlatformId>(newLogins.OrderBy(i => i.platform));
            // The result is wrapped read-only so that outside code cannot reorder it and break the
            // SequenceEqual comparison in SwitchToPlatformIds.
            LinkedPlatformIds = new ReadOnlyCollection<PlatformId>(sortedLogins);

            // This must run after LinkedPlatformIds is assigned, because it reads the new list.
            RefreshActivePlatforms();
        }

        /// <summary>
        /// Clears and refills the set rather than patching it, so duplicate platforms in the list
        /// collapse to one entry.
        /// </summary>
        private void RefreshActivePlatforms()
        {
            linkedPlatforms.Clear();
            foreach (var linksPlatform in LinkedPlatformIds)
            {
                linkedPlatforms.Add(linksPlatform.platform);
            }
        }

        public AccountManager()
        {
            // Gives LinkedPlatformIds an empty, non-null value first. LoadPersistedIds calls
            // SetLogins only when stored logins exist, and IsLinked would throw on null.
            SetLogins(new List<PlatformId>());

            LoadPersistedIds();

            // A device restored from storage is handed to the server connector right away. An
            // unregistered device gets its credentials later, in OnDeviceRegistered.
            if (IsRegistered)
            {
                SingletonManager.ServerConnector.SetDeviceAuthentication(DeviceId, AuthToken);
            }

            // Logout events raised by these helpers come back into GameCenterLogout and
            // PlayGameServicesLogout, which restart authentication if that platform was the
            // current login.
            gameCenterHelper.SetLogoutHandler(GameCenterLogout);
            playGameServicesHelper.SetLogoutHandler(PlayGameServicesLogout);
        }

        /// <summary>
        /// Clears the current login and any running flow, so callbacks from that flow are ignored
        /// by NotActive. Only when resetDevice is true are the device credentials dropped. PlayerId
        /// is not touched, but PersistIds writes it only if newLogins is non-empty.
        /// </summary>
        public void Reset(bool resetDevice, [NotNull] IList<PlatformId> newLogins)
        {
            if (SingletonManager.debug)
            {
                Debug.Log("AccMan: Resetting...");
            }

            if (resetDevice)
            {
                // reset local ID and authorization
                DeviceId = null;
                AuthToken = null;
                SingletonManager.ServerConnector.ClearDeviceAuthentication();
            }

            CurrentLogin = null; // reset account login
            currentAuthenticationFlow = null;

            SetLogins(newLogins);

            // The state is persisted before listeners are notified, so a handler that reads
            // storage sees the reset values.
            PersistIds();

            SingletonManager.StateManager.messenger.ConnectionStateChanged();
        }


        /// Slot for pending request to restart the authentication once the current one is successfully concluded.
        private ICancellable pendingRestartAuthenticationRequest;

        /// <summary>
        /// Registers the device if it has no credentials. Otherwise it starts a new
        /// StandardAuthenticationFlow when forced, when none is running, or when the running one is
        /// stale, and it ignores the call in every other case. For example, a flow that started 6
        /// minutes ago is stale, so an unforced call replaces it.
        /// </summary>
        public void RestartAuthentication(bool force = false, string preferredPlatform = null)
        {
            // At most one delayed retry is kept: a new call cancels the earlier one before
            // deciding what to do.
            if (pendingRestartAuthenticationRequest != null)
            {
                // cancel any pending request
                pendingRestartAuthenticationRequest.Cancel();
                pendingRestartAuthenticationRequest = null;
            }

            if (SingletonManager.InAppPurchasesManager != null && SingletonManager.InAppPurchasesManager.PurchaseInProgress)
            {
                // Authentication is not started while a purchase is running. The call is retried
                // with the same arguments after TimeManager.NotifyAfter(3f) and repeats until no
                // purchase is in progress.
                pendingRestartAuthenticationRequest = SingletonManager.TimeManager.NotifyAfter(3f, () =>
                {
                    // schedule another run
                    pendingRestartAuthenticationRequest = null;
                    RestartAuthentication(force, preferredPlatform);
                });
                return;
            }

            // clear last known auth failure (if any)
            LastServerError = 0;

            // Registration comes first because every flow needs the device credentials.
            // OnDeviceRegistered calls back into this method once they exist.
            if (!IsRegistered)
            {
                if (SingletonManager.debug)
                {
                    Debug.Log("AccMan: (Re)starting registration...");
                }
                SingletonManager.ServerConnector.RegisterDevice(OnDeviceRegistered);
            }
            else if (force || currentAuthenticationFlow == null || currentAuthenticationFlow.IsStale)
            {
                if (SingletonManager.debug)
                {
                    Debug.Log("AccMan: (Re)starting authentication...");
                }

                // The previous login is dropped before the new flow starts, so IsAuthenticated is
                // false while it runs.
                CurrentLogin = null;

                if (preferredPlatform == null)
                {
                    // prefer Facebook if linked, otherwise Google Play
					preferredPlatform = IsLinkedToPlatform("Facebook") ? "Facebook" : "GooglePlay";
				}

                // If a flow is already current (the forced or stale case), StartAutheticationFlow
                // replaces it without raising ConnectionStateChanged. Late callbacks from the old
                // flow then fail NotActive.
                StartAutheticationFlow(new StandardAuthenticationFlow(preferredPlatform));
            }
            else
            {
                if (SingletonManager.debug)
                {
                    Debug.Log("AccMan: Ignoring authentication restart as there is another authentication ongoing...");
                }
            }
        }

        /// <summary>
        /// Called while a flow is running, usually after the account chooser. If the list equals
        /// the current links, the flow simply ends. Otherwise the progress of the first entry is
        /// downloaded, or, with downloadProgress false, the switch uses an empty GameProgress. The
        /// download path reads platformIds[0], so that list must not be empty.
        /// </summary>
        public void SwitchToPlatformIds(IList<PlatformId> platformIds, bool downloadProgress = true)
        {
            // Without a running flow the switch is dropped; listeners are still notified so that a
            // waiting UI can refresh.
            if (currentAuthenticationFlow == null)
            {
                Debug.LogError("AccMan: something went wrong, do not expect switch at this point");
                SingletonManager.StateManager.messenger.ConnectionStateChanged();
            }
            else if (platformIds.SequenceEqual(LinkedPlatformIds))
            {
                // suppress switch if unnecessary
                if (SingletonManager.debug)
                {
                    Debug.Log("AccMan: Staying with current logins");
                }

                // The comparison depends on order, so a caller list must follow the same platform
                // ordering as LinkedPlatformIds to count as unchanged.
                AuthFlowEnded();
            }
            else if (downloadProgress)
            {
                if (SingletonManager.debug)
                {
                    Debug.Log("AccMan: Dowloading progress for " + ListUtils.ToString(platformIds));
                }

                // The switch itself happens in AccountSwitchFlow.OnSuccess, which returns to the
                // private overload with the downloaded progress and the server's list of ids.
                StartAutheticationFlow(new AccountSwitchFlow(platformIds[0]));
            }
            else
            {
                SwitchToPlatformIds(platformIds, new GameProgress());
            }
        }

        /// Actually switches to the specified login, discarding any current game progress and using the one downloaded
        /// from server for the given login.
        private void SwitchToPlatformIds(IList<PlatformId> platformIds, GameProgress progress)
        {
            if (SingletonManager.debug)
            {
                Debug.Log("AccMan: Switching to " + ListUtils.ToString(platformIds));
            }

            // reset local progress
            SingletonManager.Instance.ResetProgress(false, platformIds, progress);

            // start new game state
            RestartAuthentication(true);
        }

        /// <summary>
        /// Successful end of a flow. The flow is cleared first, then the player id and links are
        /// updated and persisted, and only then is CurrentLogin set and listeners notified.
        /// Handlers therefore see IsAuthenticating false and IsAuthenticated true together.
        /// </summary>
        private void AuthFlowCompleted([NotNull] PlatformId login, [NotNull] string playerId, [NotNull] IList<PlatformId> activePlatformIds)
        {
            if (SingletonManager.debug)
            {
                Debug.Log("AccMan: auth flow completed with " + login);
            }

            currentAuthenticationFlow = null;

            UpdatePlayerId(playerId);
            SetLogins(activePlatformIds);

            PersistIds();

            CurrentLogin = login;
            // invoke event handler accordingly
            SingletonManager.StateManager.messenger.ConnectionStateChanged();
        }

        /// <summary>
        /// Failed or empty end of a flow. For example, a null error with status 503 becomes "HTTP
        /// status code 503" and sets LastServerError to 503. An error "x" with status 500 becomes
        /// "x, HTTP status code 500". A status of 0 or 200 leaves both unchanged.
        /// </summary>
        private void AuthFlowEnded(string error = null, int httpStatusCode = 0)
        {
            if (isServerConnectionError(httpStatusCode))
            {
                error = (string.IsNullOrEmpty(error) ? string.Empty : error + ", ") + "HTTP status code " + httpStatusCode;

                LastServerError = httpStatusCode;
            }

            if (error != null)
            {
                if (SingletonManager.debug)
                {
                    Debug.LogWarning("AccMan: auth flow failed due to " + error);
                }
            }
            else
            {
                if (SingletonManager.debug)
                {
                    Debug.Log("AccMan: auth flow ended without login");
                }
            }

            currentAuthenticationFlow = null;
            // invoke event handler accordingly
            SingletonManager.StateManager.messenger.ConnectionStateChanged();

            // The login count is updated only when there was no HTTP error, that is, when the
            // status is 0 or 200.
            if(!isServerConnectionError(httpStatusCode)) { SingletonManager.ServerConnector.UpdateLoginCount(); }
        }
        
        /// <summary>
        /// For example, 404 returns true, while 200 and 0 return false. Network loss therefore does
        /// not count as a server error and does not set LastServerError.
        /// </summary>
        private bool isServerConnectionError(int httpStatusCode)
        {
            // 200 - Status OK. Anything else is an error.
            // 0 - Unknown - occurs when disconnected from the network.
            return httpStatusCode != 0 && httpStatusCode != 200;
        }
        
        // Login state & user information.
        
        /// At any point, only one authentication flow is allowed to run. When one is about to start, it sets itself here.
        /// It resets itself to null when it completes. This variable can be used to explicitly halt the current flow by
        /// resetting it to null. Such immediate halting breaks all other async calls used within the flows and effectively halts
        /// the authentication process.
        [CanBeNull] private AuthenticationFlow currentAuthenticationFlow = null;
        
        // Currently logged in platform id or null if not logged in.
        public PlatformId CurrentLogin { get; private set; }

        /// Indicates the current authentication state.
        public bool IsAuthenticated
        {
            // Depends only on CurrentLogin, which AuthFlowCompleted sets and Reset,
            // RestartAuthentication and LogoutFromAllPlatforms clear.
            get { return CurrentLogin != null; }
        }

        /// isAuthenticating indicates ongoing authentication.
        public bool IsAuthenticating
        {
            // True from StartAutheticationFlow until AuthFlowCompleted, AuthFlowEnded, Reset or
            // LogoutFromAllPlatforms clears the flow.
            get { return currentAuthenticationFlow != null; }
        }

        public bool IsAuthenticatedViaFacebook
        {
            get { return CurrentLogin != null && CurrentLogin.platform == FacebookHelper.Platform; }
        }

        public bool IsAuthenticatedViaGameCenter
        {
            get { return CurrentLogin != null && CurrentLogin.platform == GameCenterHelper.Platform; }
        }

		public bool IsAuthenticatedViaPlayGameServices
		{
			get { return CurrentLogin != null && CurrentLogin.platform == PlayGameServicesHelper.Platform; }
		}

		public bool CanConnectToFacebook
        {
            get
            {
                // For example, a registered device that is logged in via Game Center, with no flow
                // running and an initialized Facebook helper, can connect. While any flow is
                // running it cannot.
                return IsRegistered && !IsAuthenticating && !IsAuthenticatedViaFacebook && facebookHelper.IsInitialized;
            }
        }
        
        public bool CanConnectToPlayServices
        {
            get
            {
                // Checks only registration and that no flow is running. PlayGameServicesLogin
                // relies on this so that its new flow starts from idle.
                return IsRegistered && !IsAuthenticating;
            }
        }

        /// <summary>
        /// Nonzero after AuthFlowEnded saw an HTTP status other than 0 and 200. It is set back to 0
        /// each time RestartAuthentication actually proceeds.
        /// </summary>
        public bool HasServerError { get { return LastServerError != 0; } }

        public int LastServerError { get; private set; }

        // FB helper.
        private readonly FacebookHelper facebookHelper = new FacebookHelper();
        
        // Game center helper to use with game center and iOS accounts.
        private readonly GameCenterHelper gameCenterHelper = new GameCenterHelper();

		// Play Game Services helper to use with Play Game Services and Android accounts.
		private readonly PlayGameServicesHelper playGameServicesHelper = new PlayGameServicesHelper();

		/// <summary>
		/// The server connector's callback for RegisterDevice. A reply that arrives after the
		/// device already has credentials is ignored, so a second registration cannot overwrite the
		/// first.
		/// </summary>
		private void OnDeviceRegistered(JSONObject jsonObject)
        {
            if (IsRegistered)
            {
                Debug.LogWarning("AccMan: Ignoring stale device registration");
                return;
            }

            if (!SetDeviceAuthFromJson(jsonObject))
            {
                // A reply without both deviceId and authToken aborts with an exception instead of
                // leaving the device half-registered.
                throw new MessageParsingException();
            }

            // The credentials are persisted before use, so they survive a restart even if the
            // following authentication fails.
            PersistIds();

            SingletonManager.ServerConnector.SetDeviceAuthentication(DeviceId, AuthToken);

            if (SingletonManager.debug)
            {
                Debug.Log("AccMan: Registered as " + DeviceId);
            }

            // restart auth to use it with the new device authentication
            RestartAuthentication();
        }

        /// <summary>
        /// Makes newFlow current before calling Start, because its callbacks, even synchronous
        /// ones, check NotActive against currentAuthenticationFlow. Listeners are told only about
        /// the idle-to-active change; a flow that replaces another does not trigger a notification.
        /// </summary>
        private void StartAutheticationFlow([NotNull] AuthenticationFlow newFlow)
        {
            var calledFromConnectionStatusChange = currentAuthenticationFlow == null;
            currentAuthenticationFlow = newFlow;

            // invokle event handler if this was a transition from idle to active flow
            if (calledFromConnectionStatusChange)
            {
                SingletonManager.StateManager.messenger.ConnectionStateChanged();
            }
            
            currentAuthenticationFlow.Start();
        }

        /// <summary>
        /// Base for the login steps. Each subclass starts an asynchronous request in Start and
        /// guards every callback with NotActive, so only the current flow can change account state.
        /// </summary>
        private abstract class AuthenticationFlow
        {
            /// <summary>
            /// Bound once from the singleton when the flow is constructed, so flows assume the
            /// AccountManager already exists by then.
            /// </summary>
            protected readonly AccountManager accountManager = SingletonManager.AccountManager;
            
            /// <summary>
            /// Taken in UTC, as is the time in IsStale, so the age is not affected by local clock
            /// zone changes.
            /// </summary>
            protected readonly DateTime startTimestamp = DateTime.Now.ToUniversalTime();
            public abstract void Start();

            public virtual bool IsStale
            {
                get
                {
                    // 5 minute is eternity, I guess
                    return (DateTime.Now.ToUniversalTime() - startTimestamp).TotalMinutes > 5;
                }
            }
            
            /// <summary>
            /// Compares by reference, so a flow counts as inactive once another flow replaces it or
            /// the manager clears the slot. The caller returns without touching any state.
            /// </summary>
            protected bool NotActive(string step)
            {
                if (this != accountManager.currentAuthenticationFlow)
                {
                    Debug.LogWarning("AccMan: ignoring stale " + step);
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Refreshes the login of one external platform and then activates, links or offers a
        /// choice, depending on how that login relates to the stored links.
        /// </summary>
        private class StandardAuthenticationFlow : AuthenticationFlow
        {
            private readonly string platform;

            public StandardAuthenticationFlow(string platform)
            {
                this.platform = platform;
            }
            
            public override void Start()
            {
                // For an unknown platform, RefreshExternalLogin invokes neither callback, so this
                // flow stays current until it becomes stale or is replaced.
                accountManager.RefreshExternalLogin(platform, OnExternalLoginSuccess, OnExternalLoginFailure);
            }
            
            protected void OnExternalLoginSuccess([NotNull] LoginInformation login)
            {
                if(NotActive("login success")) return;
                
                if (SingletonManager.debug) { Debug.Log("AccMan: external login for " + platform + " resulted " + login); }
                if (login.facebookAccessToken != null && SingletonManager.debug) { Debug.Log("AccMan: FB: " + login.platformId + " / <access token present>"); }
                
                // A login that is already linked, or any login on an unlinked device, goes
                // straight to activation. Only a login outside an existing link set needs a
                // decision.
                if (accountManager.IsLinked && !accountManager.LinkedPlatformIds.Contains(login.platformId))
                {
                    // Linking is attempted only while authenticated and when no id of that
                    // platform is linked yet. A second, different id of an already linked platform
                    // counts as a conflict.
                    if (accountManager.IsAuthenticated && !accountManager.IsLinkedToPlatform(login.platformId.platform))
                    {
                        // linking account tied to the device using other platform accounts
                        if (SingletonManager.debug)
                        {
                            Debug.Log("AccMan: linking to " + login);
                        }
                        accountManager.StartAutheticationFlow(new AccountLinkFlow(login));
                    }
                    else
                    {
                        // probably user switched to a conflicting account
                        if (SingletonManager.debug)
                        {
                            Debug.Log("AccMan: conflicting login " + login + ", starting account choice flow");
                        }
                        accountManager.StartAutheticationFlow(new AccountChoiceFlow(login.platformId));
                    }
                }
                else if (accountManager.IsRegistered) // check if device is still registered, otherwise wait and let the registration flow sovle that
                {
                    // If the device is not registered, no call is made here, so the flow stays
                    // current until it is replaced or becomes stale.
                    ActivateAccount(login);
                }
            }

            /// <summary>
            /// The outcome depends on the state: secondary logins end the flow, a failed Facebook
            /// login falls back to Play Game Services once, and any other failure ends the flow
            /// without a login.
            /// </summary>
            protected void OnExternalLoginFailure()
            {
                if(NotActive("login failure")) return;
                
                if (accountManager.IsAuthenticated)
                {
                    // Flow resulted from account switch / link, tied external account login failed.
                    accountManager.AuthFlowEnded("secondary login failed");
                }
                else if (platform == FacebookHelper.Platform)
                {
                    if (SingletonManager.debug) { Debug.Log("AccMan: FB login failed, falling back to PGS"); }
                    // This replaces the current flow, so no connection-state notification is
                    // raised between the two attempts.
                    accountManager.StartAutheticationFlow(new StandardAuthenticationFlow(PlayGameServicesHelper.Platform));
                }
                else
                {
                    // No valid login possible, use dummy.
                    accountManager.AuthFlowEnded("no valid platform login");
                }
            }

            /// <summary>
            /// Sends the login to the server. On success it completes the flow with the server's
            /// player id and platform ids and then syncs progress if the game state allows it. On
            /// failure it resets, logs out or ends the flow according to the HTTP status.
            /// </summary>
            private void ActivateAccount([NotNull] LoginInformation login)
            {
                if (SingletonManager.debug)
                {
                    Debug.Log("AccMan: activating " + login);
                }

                // Captured before the request, because AuthFlowCompleted in the callback replaces
                // the links and would change IsLinked.
                var isFirstTimeOnThisDevice = !accountManager.IsLinked;

                SingletonManager.ServerConnector.ActivateAccount(login, gameProgressSummary =>
                {
                    if(NotActive("activation success")) return;
                    
                    if (isFirstTimeOnThisDevice && string.IsNullOrEmpty(gameProgressSummary.version))
                    {
                        // first startup
                        GoogleAnalyticsHelper.LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory.Account, "Link", login.platformId.platform);
                    }

                    // Activation through Facebook counts as having completed the Facebook
                    // tutorial.
                    if (login.platformId.platform == FacebookHelper.Platform)
                    {
                        //Complete taking the Facebook Account Tutorial
                        SingletonManager.TutorialManager.CompleteTutorial(TutorialType.Facebook);
                    }

                    // server gives us an updated platform id, use that
                    PlatformId activeLoginId = gameProgressSummary.platformIds.FirstOrDefault(p => p.id == login.platformId.id) ?? login.platformId;

                    // complete current auth flow
                    accountManager.AuthFlowCompleted(activeLoginId, gameProgressSummary.playerId, gameProgressSummary.platformIds);

                    // Sync runs only after AuthFlowCompleted, so it sees the new player id and
                    // links.
                    if (SingletonManager.StateManager.SyncAllowed)
                    {
                        SingletonManager.ProgressManager.SyncProgress(gameProgressSummary);
                    }
                    else
                    {
                        if (SingletonManager.debug) { Debug.Log("AccMan: skipping sync due to game state"); }
                    }
                }, status =>
                {
                    if(NotActive("activation failure")) return;
                    
                    if (status == 401) // Unauthorized
                    {
                        // HACK to avoid wasting a lot of time trying to suppress this
                        // Just do a complete reset so we can proceed with an empty progress
                        accountManager.Reset(true, accountManager.LinkedPlatformIds);
                        accountManager.RestartAuthentication(true);
                    }

                    if (status == 403 && platform == FacebookHelper.Platform) // Forbidden
                    {
                        // HACK if we are using Facebook fallback to logging out of it
                        accountManager.FacebookLogout();
                        accountManager.RestartAuthentication(true);
                    }
                    else
                    {
                        // complete current auth flow as failed
                        accountManager.AuthFlowEnded(httpStatusCode: status);
                    }
                });
            }
        }
        
        /// <summary>
        /// Same handling as a standard Facebook flow, but it starts with an interactive
        /// facebookHelper.Login instead of a refresh.
        /// </summary>
        private class FacebookConnectFlow : StandardAuthenticationFlow
        {
            public FacebookConnectFlow() : base(FacebookHelper.Platform)
            {
                
            }

            public override void Start()
            {
                accountManager.facebookHelper.Login(OnExternalLoginSuccess, OnExternalLoginFailure);
            }
        }
        
        /// <summary>
        /// Asks the server to add a new login to the current account. Success completes the flow
        /// with the server's list of active ids. A conflict, where the login already has its own
        /// progress, opens the account chooser and leaves this flow current. Any other failure ends
        /// the flow.
        /// </summary>
        private class AccountLinkFlow : AuthenticationFlow
        {
            private readonly LoginInformation login;

            public AccountLinkFlow(LoginInformation login)
            {
                this.login = login;
            }
            
            public override void Start()
            {
                SingletonManager.ServerConnector.LinkAccount(login, activePlatformIds =>
                {
                    if(NotActive("link request success")) return;
                    
                    // Link successful
                    GoogleAnalyticsHelper.LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory.Account, "Link", login.platformId.platform);

                    if (login.platformId.platform.Equals(FacebookHelper.Platform))
                    {
                        GoogleAnalyticsHelper.MarkFacebookMembership();

                        // This happens every time someone starts the game while linked with Facebook.
                        // Only log it if GA verbose logging is on - the Facebook sign-in is mentioned in the documentation.
                        if (GoogleAnalyticsHelper.Verbose)
                        {
                            //Track Intent to connect to Facebook
                            GoogleAnalyticsHelper.LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory.Social, "Connect", "Facebook");
                        }
                    }

                    SingletonManager.ProgressManager.RetrieveFriendHighscores(true);

                    // PlayerId is passed back unchanged because linking adds a login to the
                    // existing player.
                    accountManager.AuthFlowCompleted(login.platformId, accountManager.PlayerId, activePlatformIds);
                    SingletonManager.StateManager.messenger.SyncProgress(false);
                }, summary =>
                {
                    if(NotActive("link request conflict")) return;
                    
                    // We are linking to an account that has a progress, so an automatic merge is *not* possible - the client
                    // has to decide which one to take. Show the account chooser dialog.
                    SingletonManager.ProgressManager.ShowAccountChooserDialog(summary);
                }, status =>
                {
                    if(NotActive("link request failure")) return;
                    
                    // complete current auth flow as failed
                    accountManager.AuthFlowEnded(httpStatusCode: status);
                });
            }
        }

        /// <summary>
        /// Downloads the full progress for one login and then switches the local game to it through
        /// SwitchToPlatformIds.
        /// </summary>
        private class AccountSwitchFlow : AuthenticationFlow
        {
            private readonly PlatformId platformId;

            public AccountSwitchFlow(PlatformId platformId)
            {
                this.platformId = platformId;
            }
            
            public override void Start()
            {
                // Clears the connector's last known state before the download, so the switch does
                // not start from data of the previous account.
                SingletonManager.ServerConnector.ResetLastKnownState();

                // fetch progress for the selected login
                SingletonManager.ServerConnector.FetchProgress(platformId, OnSuccess, OnFailure);
            }
            
            private void OnSuccess(IList<PlatformId> platformIds, GameProgress progress)
            {
                if(NotActive("progress download")) return;
                
                // The server's list of ids, not only the single requested id, becomes the new link
                // set after the reset.
                accountManager.SwitchToPlatformIds(platformIds, progress);
            }

            private void OnFailure(int httpCode)
            {
                if(NotActive("progress download failure")) return;
                
                // complete current auth flow as failed
                accountManager.AuthFlowEnded("failed to download new game progress", httpCode);
            }
        }

        /// <summary>
        /// Fetches only a progress summary for a conflicting login and shows the account chooser.
        /// The flow stays current while the dialog is open, and a choice made in the dialog arrives
        /// through SwitchToPlatformIds.
        /// </summary>
        private class AccountChoiceFlow : AuthenticationFlow
        {
            private readonly PlatformId platformId;

            public AccountChoiceFlow(PlatformId platformId)
            {
                this.platformId = platformId;
            }

            public override void Start()
            {
                SingletonManager.ServerConnector.FetchProgressSummary(platformId, OnSuccess, OnFailure);
            }
            
            private void OnSuccess(GameProgressSummary cloudSummary)
            {
                if(NotActive("progress summary download")) return;
                
                if (SingletonManager.debug) { Debug.Log("AccMan: progress summary downloaded, now offering account switch"); }
                SingletonManager.ProgressManager.ShowAccountChooserDialog(cloudSummary);
            }

            private void OnFailure(int httpCode)
            {
                if(NotActive("progress summary download failure")) return;
                
                // complete current auth flow as failed
                accountManager.AuthFlowEnded("failed to download progress summary", httpCode);
            }
        }

        public bool IsLoggedIn
        {
            // Reports whether any external helper has a login. This is separate from
            // IsAuthenticated, which needs a completed flow.
            get { return facebookHelper.IsLoggedIn || gameCenterHelper.IsLoggedIn || playGameServicesHelper.IsLoggedIn; }
        }

        /// <summary>
        /// Chooses one id and asks the matching helper for its image. Facebook wins over all other
        /// platforms, and the last Facebook entry wins among several. For example, [GameCenter:a,
        /// Facebook:b] uses Facebook:b. An empty or null list, or an unknown platform, yields
        /// LazyImage.NoImage().
        /// </summary>
        public LazyImage GetProfileImage(IList<PlatformId> platformIds, bool persist)
        {
            if (platformIds == null || platformIds.Count < 1) { return LazyImage.NoImage(); } // no id, no image

            // prefer Facebook if present
            var selected = platformIds[0];
            foreach (var platformId in platformIds)
            {
                if (platformId.platform == FacebookHelper.Platform) { selected = platformId; }
            }

            switch (selected.platform)
            {
                case FacebookHelper.Platform: return facebookHelper.GetUserImage(selected.id, persist);
                case GameCenterHelper.Platform: return gameCenterHelper.GetUserImage(selected.id, persist);
                case PlayGameServicesHelper.Platform: return playGameServicesHelper.GetUserImage(selected.id, persist);
                default: Debug.LogError("AccMan: unknown platform " + selected.platform);
                    return LazyImage.NoImage(); // do not show any image
            }
        }

        /// <summary>
        /// Dispatches on the platform name to the helper's Refresh. The helper reports back through
        /// exactly the callbacks passed in.
        /// </summary>
        private void RefreshExternalLogin(string platform, Action<LoginInformation> loginSuccessAction, Action loginFailureAction)
        {
            switch (platform)
            {
                case FacebookHelper.Platform: facebookHelper.Refresh(loginSuccessAction, loginFailureAction); break;
                case GameCenterHelper.Platform: gameCenterHelper.Refresh(loginSuccessAction, loginFailureAction); break;
                case PlayGameServicesHelper.Platform: playGameServicesHelper.Refresh(loginSuccessAction, loginFailureAction); break;
                default: Debug.LogError("AccMan: unknown platform " + platform); break;
            }
        }

        public void FacebookLogin()
        {
            // The method refuses to start while another flow is running or Facebook is already the
            // login, so it never replaces an active flow.
            if (!CanConnectToFacebook)
            {
                Debug.LogError("AccMan: call to FacebookLogin when it is not possible");
                return;
            }

            StartAutheticationFlow(new FacebookConnectFlow());
        }
        
        /// <summary>
        /// Logs out of Facebook. If Facebook was the current login, a forced restart prefers Play
        /// Game Services so that the same platform is not tried again at once.
        /// </summary>
        public void FacebookLogout()
        {
            if (SingletonManager.debug)
            {
                Debug.Log("AccMan: FB logout");
            }

            facebookHelper.Logout();

            // restart authentication if FB was used for login
            if (CurrentLogin != null && CurrentLogin.platform == FacebookHelper.Platform)
            {
                RestartAuthentication(true, PlayGameServicesHelper.Platform);
            }
        }

        /// <summary>
        /// Clearing the flow makes every callback still pending fail NotActive. The stored links
        /// and device credentials stay untouched.
        /// </summary>
        public void LogoutFromAllPlatforms()
        {
            if (SingletonManager.debug)
            {
                Debug.Log("AccMan: logging out of all platforms");
            }

            facebookHelper.Logout();
            playGameServicesHelper.Logout();
            CurrentLogin = null;
            currentAuthenticationFlow = null;
            SingletonManager.StateManager.messenger.ConnectionStateChanged();
        }

        /// <summary>
        /// Called by the Game Center helper's logout handler set in the constructor. If Game Center
        /// was the current login, a forced restart prefers Facebook.
        /// </summary>
        public void GameCenterLogout()
        {
            if (SingletonManager.debug)
            {
                Debug.Log("GC: Local player logged out");
            }

            gameCenterHelper.Logout();

            // restart authentication if GC was used for login
            if (CurrentLogin != null && CurrentLogin.platform == GameCenterHelper.Platform)
            {
                RestartAuthentication(true, FacebookHelper.Platform);
            }
        }

        public void PlayGameServicesLogout()
        {
            if (SingletonManager.debug)
            {
                Debug.Log("PGS: Local player logged out");
            }
            playGameServicesHelper.Logout();

            // restart authentication if PGS was used for login
            if (CurrentLogin != null && CurrentLogin.platform == PlayGameServicesHelper.Platform)
            {
                RestartAuthentication(true, FacebookHelper.Platform);
            }
        }

		/// <summary>
		/// Enables the Play Game Services helper before the flow starts, so its Refresh can run.
		/// The guard guarantees that no flow is running, so the start raises a connection-state
		/// notification.
		/// </summary>
		public void PlayGameServicesLogin()
        {
            if (SingletonManager.debug)
            {
                Debug.Log("PGS: Local player login");
            }

			if (!CanConnectToPlayServices)
			{
				if (SingletonManager.debug)
				{
					Debug.Log("PGS: User currentlly authenticated via Facebook");
				}
				return;
			}
			playGameServicesHelper.Enabled = true;
			StartAutheticationFlow(new StandardAuthenticationFlow(PlayGameServicesHelper.Platform));
		}

        /// Invite friends to the game.
        /// Note: Only works with Facebook, for now.
        public void InviteFriends(Action success)
        {
            facebookHelper.InviteFriends(success);
        }

        public void Initialize()
        {
            facebookHelper.Initialize();
        }

        /// <summary>
        /// Checks platform names only, via the set rebuilt in SetLogins, not a specific account id.
        /// </summary>
        public bool IsLinkedToPlatform(string platform)
        {
            return linkedPlatforms.Contains(platform);
        }
        
        /// <summary>
        /// Only the Game Center helper's failure flag is reset for a new session.
        /// </summary>
        public void MarkNewSession()
        {
            gameCenterHelper.ResetFailureFlag();
        }

        /// Static access to local account state.

        private static string IdPath
        {
            get
            {
                // Location of the older file-based store. LoadPersistedIds migrates its contents,
                // and PersistIds deletes it on every save.
                return Path.Combine(SingletonManager.DataPath, "device");
            }
        }

        /// <summary>
        /// Returns false and leaves every field untouched unless the object has both deviceId and
        /// authToken. The player id is optional and is applied only when present.
        /// </summary>
        private bool SetDeviceAuthFromJson(JSONObject jsonObject)
        {
            if (!jsonObject.IsObject || !jsonObject.HasFields(new[] {DeviceIdKey, AuthTokenKey}))
            {
                return false;
            }

            DeviceId = jsonObject.GetField(DeviceIdKey).str;
            AuthToken = jsonObject.GetField(AuthTokenKey).str;

            if (jsonObject.HasField(PlayerIdKey))
            {
                UpdatePlayerId(jsonObject.GetField(PlayerIdKey).str);
            }

            return true;
        }

        /// <summary>
        /// Returns early for an unchanged id, so Crashlytics and the analytics override are not set
        /// again on every completed flow. A null id clears the analytics override and leaves
        /// Crashlytics unchanged.
        /// </summary>
        private void UpdatePlayerId(string playerId)
        {
            if (playerId == PlayerId)
                return;

            PlayerId = playerId;

            if (playerId == null)
            {
                // unsetting
                GoogleAnalyticsV3.instance.ClearUserIDOverride();
            }
            else
            {
                // update crashlytics user id
                Crashlytics.SetUserIdentifier(playerId);

                // GA
                GoogleAnalyticsV3.instance.SetUserIDOverride(playerId);
            }
        }

        /// <summary>
        /// Reads the Base64 binary JSON stored in PlayerPrefs under the device_id key. If that is
        /// empty, it reads the file at IdPath instead, copies it into PlayerPrefs in the same
        /// format and deletes the file. Device credentials and logins are applied only if the
        /// result is a JSON object.
        /// </summary>
        private void LoadPersistedIds()
        {
            var jsonObject = new JSONObject();

            var legacyBase64String = PlayerPrefs.GetString(IdSettingsKey, string.Empty);

            if (!string.IsNullOrEmpty(legacyBase64String))
            {
                // Any failure to decode or delete is swallowed, so loading continues with whatever
                // jsonObject holds at that point.
                try
                {
                    jsonObject = SerializationUtils.BinaryToJson(Convert.FromBase64String(legacyBase64String));
                    File.Delete(IdPath);
                }
                catch {  }
            }
            else if (File.Exists(IdPath))
            {
                jsonObject = new JSONObject(File.ReadAllText(IdPath));
                PlayerPrefs.SetString(IdSettingsKey, Convert.ToBase64String(SerializationUtils.JsonToBinary(jsonObject)));
                File.Delete(IdPath);
            }

            if (jsonObject.IsObject)
            {
                SetDeviceAuthFromJson(jsonObject);

                // Without a stored logins entry, the empty list set by the constructor remains.
                if (jsonObject.HasField(LoginsKey))
                {
                    SetLogins(PlatformId.ParsePlatformIds(jsonObject.GetField(LoginsKey)));
                }
            }

            if (SingletonManager.debug)
            {
                var loginDescription = string.Empty;
                foreach (var id in LinkedPlatformIds)
                {
                    if (loginDescription.Length > 0) { loginDescription += ","; }
                    loginDescription += id;
                }

                Debug.Log("AccMan: loaded IDS: DeviceId=" + DeviceId + ", AuthToken=" + (AuthToken != null ? "<set>" : "<none>") + "\nPlatformIds=[" + loginDescription + "]");
            }
        }

        /// <summary>
        /// Builds a new object from the current state, so fields absent from the state are dropped
        /// from storage. For example, an unregistered, unlinked device stores an empty object. The
        /// file at IdPath is removed, so only PlayerPrefs keeps the data.
        /// </summary>
        private void PersistIds()
        {
            var jsonObject = new JSONObject(JSONObject.Type.OBJECT);

            if (IsRegistered) // device registered?
            {
                jsonObject.AddField(DeviceIdKey, DeviceId);
                jsonObject.AddField(AuthTokenKey, AuthToken);
            }

            if (IsLinked) // linked to account?
            {
                jsonObject.AddField(LoginsKey, PlatformId.SerializePlateformIds(LinkedPlatformIds));
                jsonObject.AddField(PlayerIdKey, PlayerId);
            }

            // Delete legacy file.
            File.Delete(IdPath);

            //Save to PlayerPrefs
            PlayerPrefs.SetString(IdSettingsKey, Convert.ToBase64String(SerializationUtils.JsonToBinary(jsonObject)));
        }
    }
}
