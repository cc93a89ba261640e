/*
 * Ties the API client to the locally stored account state. The constructor builds the managers and
 * the API client, then registers the response handlers before anything else runs, hooks favourite
 * and connection events, and fetches account data once right away and again every hour. Every
 * response passes through a general handler that copies account and plan data into the stored
 * Details and Account instances, while typed hooks store tokens, keys and lists for particular
 * request types. Login and account creation save the credentials first, run the auth request and
 * then PostLoginSetup, while an authentication error from any request leads to at most one logout
 * at a time.
 */
using System;
using Utilizr.Logging;
using System.IO;
using Utilizr;
using Utilizr.Info;
using Utilizr.Conversion;
using VPNShared.SoftwareUpdate;
using VPNShared;
using VPNShared.Servers;
using GetText;
using System.Net;
using VPNShared.Website;
using Utilizr.Async;
using System.Threading;
using System.Linq;
using System.Runtime.Serialization.Json;
using VPNShared.Realtime;

namespace VPNShared
{
    /// <summary>
    /// Application state - exposes all of the APIs and manages the authentication details
    /// </summary>
	public class AppState
	{
        /// <summary>
        /// Raised by the response handler once both stored Details and Account have been saved, so
        /// subscribers read values that are already persisted.
        /// </summary>
        public event EventHandler AccountDataUpdated;
        public event EventHandler<LogoutEventArgs> LoggedOut;

        /// <summary>
        /// Gets the VPN controller
        /// </summary>
        public IVPNController VPNController { get; private set; }

        /// <summary>
        /// Gets the notification managery
        /// </summary>
        public NotificationManager NotificationManager { get; private set; }

        /// <summary>
        /// Gets the application version
        /// </summary>
        public System.Version ApplicationVersion { get; private set; }

        /// <summary>
        /// Gets the update manager
        /// </summary>
        public UpdateManager UpdateManager { get; private set; }

        /// <summary>
        /// Gets the website links
        /// </summary>
        public VPNShared.Website.Links WebsiteLinks { get; private set; }

        /// <summary>
        /// Gets the API client
        /// </summary>
        public APIClient APIClient { get; private set; }

        /// <summary>
        /// Gets or sets the RTMClient.
        /// </summary>
        /// <value>The RTMC lient.</value>
	    public RTMClient RTMClient {get;set;}

        /// <summary>
        /// Gets a value indicating whether we are logged in or not
        /// </summary>
        /// <value><c>true</c> if this instance is logged in; otherwise, <c>false</c>.</value>
        public bool IsLoggedIn
        {
            // True only when both the stored username and the encrypted token are non-empty;
            // LogOut nulls both, so it turns false right after a logout, and the scheduled fetch
            // and the response handler both check it first.
            get { return !(StringEx.IsNullOrEmpty(Loadable<Details>.Instance.Username) || StringEx.IsNullOrEmpty(Loadable<Secure>.Instance.EncryptedToken)); }
        }

        /// <summary>
        /// Guards the authentication-error handler so that, while one thread is running a logout,
        /// the other threads that report auth errors return at once instead of queueing further
        /// logouts.
        /// </summary>
        private Mutex _authMutex;

        /// <summary>
        /// Initializes a new instance of the <see cref="VPNShared.AppState"/> class.
        /// </summary>
        public AppState(IVPNController vpnController, IUpdateHandler updateHandler, System.Version applicationVersion)
        {
            // Created unowned, so the first WaitOne(0) in the auth-error handler can acquire it.
            _authMutex = new Mutex(false);
            // Logging is configured before any other component is created, so their log calls go
            // to main.log in the log directory.
            Utilizr.Logging.Log.BasicConfigure(Path.Combine(AppInfo.LogDirectory, "main.log"), "{Asctime} : {Category,10} : {LevelName} : {Message} : {InterestingObjects}");
            this.ApplicationVersion = applicationVersion;

            this.UpdateManager = new UpdateManager(this, updateHandler);
            this.VPNController = vpnController;
            this.NotificationManager = new NotificationManager(this);

            // The parameterless constructor reads the username, URL, email, token and hardware id
            // from the stored configuration, so a previous session is picked up here.
            this.APIClient = new APIClient();

            this.WebsiteLinks = new Links(this);

            // Must come before the first fetch at the end of the constructor; requests begun
            // earlier could complete before any handler is attached and their results would not be
            // stored.
            this.SetupApiHooks();

            Loadable<Favourites>.Instance.CityAdded += delegate(object sender, VPNCity city)
            {
                // Fire-and-forget: the returned IAsyncResult is discarded, so nothing here waits
                // for or observes the result of the server call.
                APIClient.BeginExecuteRequest(new PutFavouriteRequest { name = city.City});
            };

            Loadable<Favourites>.Instance.CityRemoved += delegate(object sender, VPNCity city)
            {
                APIClient.BeginExecuteRequest(new DeleteFavouriteRequest { name = city.City});
            };

            // Records each connected server in the recents list.
            VPNController.Connected += delegate(object sender, VPNServer server, Exception error)
            {
                Loadable<Recents>.Instance.Add(server);
            };

            // Runs once at startup; it returns immediately when nobody is logged in.
            this.FetchApiCallForSchedule();

            // Due time and period are both 3600000 ms, one hour, and the callback runs on a
            // thread-pool thread; the timer is stored in a field so it stays referenced for the
            // life of this object.
            this._apiTimer = new Timer(o => this.FetchApiCallForSchedule(), null, 3600000, 3600000);
            this.SetupRTMClient();
        }

        private Timer _apiTimer;

        private void SetupRTMClient()
        {
            // The RTM client is created with this AppState, and its refresh events below only
            // start requests; the results are stored by the hooks registered in SetupApiHooks.
            RTMClient = new RTMClient(this);

            RTMClient.RefreshAccount += delegate
            {
                APIClient.BeginExecuteRequest(new GetAccountRequest());
                APIClient.BeginExecuteRequest(new GetServerRequest());
            };

            RTMClient.RefreshServerList += delegate
            {
                APIClient.BeginExecuteRequest(new GetServerRequest());
            };

            //Hooked to allow for future implementation
            RTMClient.FavouriteAdded += message => Log.Info("APPSTATE", "favourite event not implemented");
            RTMClient.FavouriteRemoved += message => Log.Info("APPSTATE", "favourite event not implemented");
        }

        /// <summary>
        /// Starts five independent asynchronous requests and does not wait for them; each result is
        /// stored by the matching hook or by the general response handler.
        /// </summary>
        private void FetchApiCallForSchedule()
        {
            if(!IsLoggedIn)
            {
                return;
            }

            APIClient.BeginExecuteRequest(new GetAccountRequest());
            APIClient.BeginExecuteRequest(new GetServerRequest());
            APIClient.BeginExecuteRequest(new GetFavouriteRequest());
            APIClient.BeginExecuteRequest(new GetSecretRequest());
            APIClient.BeginExecuteRequest(new GetQuickConnectRequest());

            // Renews auto-login when the stored expiry falls within the next hour: with now at
            // 12:00 UTC and an expiry of 12:30, 12:30 < 13:00 and an AutoLoginRequest is sent,
            // whereas an expiry of 14:00 sends nothing until a later hourly run.
            if (Loadable<Secure>.Instance.SSOExpiryTimestamp.ToDateTime(DateTimeKind.Utc) < DateTime.UtcNow.Add(TimeSpan.FromHours(1)))
            {
                APIClient.BeginExecuteRequest(new AutoLoginRequest());
            }
        }

        private void SetupApiHooks()
        {
            // Runs for every response; APIClient.OnAnyResponseReceived wraps the call in a
            // try/catch, so an exception thrown in here is logged and the typed hooks still run
            // afterwards.
            APIClient.ResponseReceived += delegate(AnyResponseData data)
            {
                if(!IsLoggedIn)
                {
                    return;
                }

                // Responses to these two request types are never used to update account data.
                if(data.RequestType == typeof(GetAccountChallengeRequest) ||
                    data.RequestType == typeof(GetVersionRequest))
                {
                    return;
                }

                // Responses without account data are logged and skipped, leaving stored details
                // untouched.
                if(data.Account == null)
                {
                    Log.Info("API_HOOK", "Recieved null account data in api hook from request type {0}", data.RequestType.Name);
                    return;
                }

                // Must be computed before PlanCode is overwritten further down, otherwise it would
                // always be false; stored code A with response code B gives true.
                var planChanged = Loadable<Account>.Instance.PlanCode != data.Plan.planCode;
                Loadable<Details>.Instance.Name = data.Account.name;
                Loadable<Details>.Instance.EmailAddress = data.Account.email;
                Loadable<Details>.Instance.Username = data.Account.username;
                Loadable<Details>.Instance.Id = data.Account.id;
                Loadable<Details>.SaveInstance();

                Loadable<Account>.Instance.PlanName = data.Plan.name;
                Loadable<Account>.Instance.PlanCode = data.Plan.planCode;
                Loadable<Account>.Instance.DiscountPercentage = data.Plan.discountPercentage;
                Loadable<Account>.Instance.PlanExpires = data.Plan.expiry;
                Loadable<Account>.SaveInstance();

                // Raised only after both Details and Account are saved.
                OnAccountDataUpdated();

                if(planChanged)
                {
                    // Re-runs the whole scheduled fetch after a plan change; the account response
                    // from that fetch carries the plan code just stored, so planChanged is false
                    // then and the chain ends.
                    FetchApiCallForSchedule();
                }
            };

            // Typed hooks fire only when the request's exact runtime type equals the registered
            // type, after ResponseReceived, and any exception they throw is logged by APIClient
            // rather than passed on.
            APIClient.AddCustomRequestCompleteHook<GetFavouriteRequest, GetFavouritesResponse>((r, d) => Loadable<Favourites>.Instance.Update(d.Result.cities.ToArray()));
            APIClient.AddCustomRequestCompleteHook<GetServerRequest, GetServerResponse>((r, d) => Loadable<ServerList>.Instance.Update(d.Result.ToArray()));
            APIClient.AddCustomRequestCompleteHook<GetQuickConnectRequest, GetQuickConnectResponse>((r, d) => Loadable<QuickConnects>.Instance.Update(d.Result.ConvertAll(i => i.City).ToArray()));

            // Stores the new token and the account identity when an AuthRequest completes; Login
            // relies on this hook having run before it calls PostLoginSetup.
            APIClient.AddCustomRequestCompleteHook<AuthRequest, AuthResponse>((r, d) =>
            {
                Loadable<Secure>.Instance.Token(d.Result.token);
                Loadable<Secure>.SaveInstance();
                Loadable<Details>.Instance.Username = d.data.account.username;
                Loadable<Details>.Instance.EmailAddress = d.data.account.email;
                Loadable<Details>.Instance.Id = d.data.account.id;
                Loadable<Details>.SaveInstance();
            });


            // As for AuthRequest, except that the token comes from authToken and the username from
            // the result itself.
            APIClient.AddCustomRequestCompleteHook<CreateAccountRequest, CreateAccountResponse>((r, d) =>
            {
                Loadable<Secure>.Instance.Token(d.Result.authToken);
                Loadable<Secure>.SaveInstance();
                Loadable<Details>.Instance.Username = d.Result.username;
                Loadable<Details>.Instance.EmailAddress = d.data.account.email;
                Loadable<Details>.Instance.Id = d.data.account.id;
                Loadable<Details>.SaveInstance();
            });

            APIClient.AddCustomRequestCompleteHook<AutoLoginRequest, AutoLoginResponse>(
                (r, d) =>
                {
                    Loadable<Secure>.Instance.SSOQueryParam = d.Result.urlQuery;
                    Loadable<Secure>.Instance.SSOToken(d.Result.token);
                    // Expiry is stored as Unix seconds: a current time of 1000 and a ttl of 3600
                    // give 4600, the value FetchApiCallForSchedule compares against the next hour.
                    Loadable<Secure>.Instance.SSOExpiryTimestamp = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc) + d.Result.ttl;
                    Loadable<Secure>.SaveInstance();
                });

            APIClient.AddCustomRequestCompleteHook<GetSecretRequest, GetSecretResponse>(
                (r, d) =>
                {
                    // The single returned secret is stored as the preshared key for all three
                    // protocols.
                    Loadable<Keys>.Instance.CiscoPresharedKey = d.Result.secret;
                    Loadable<Keys>.Instance.L2TPPresharedKey = d.Result.secret;
                    Loadable<Keys>.Instance.IKEv2PresharedKey = d.Result.secret;
                    Loadable<Keys>.SaveInstance();
                });

            APIClient.AddCustomRequestCompleteHook<GetPushTokenRequest, GetPushTokenResponse>(
                 (r, d) =>
                {
                    Loadable<Secure>.Instance.PushToken(d.Result.authToken);
                    // Also stored as Unix seconds, computed by adding remainingTtl seconds to the
                    // current UTC time before converting.
                    Loadable<Secure>.Instance.PushTokenExpiryTimestamp =  DateTime.UtcNow.AddSeconds(d.Result.remainingTtl).ToUnixTimestamp(DateTimeKind.Utc);
                    Loadable<Secure>.Instance.PushChannel = d.Result.channelName;
                    Loadable<Secure>.SaveInstance();
                });

            APIClient.AuthenticationError += delegate (object sender, APIClient.AuthErrorEventArgs args)
            {
                // WaitOne(0) tests without blocking, so when many requests fail together, as the
                // parallel ones in PostLoginSetup can, only the thread holding the mutex logs out.
                if (!_authMutex.WaitOne(0)) //don't wait
                    return;

                try
                {
                    // After the first logout IsLoggedIn is false, so later auth errors do nothing;
                    // passing false leaves the VPN connection alone and reports the API message.
                    if (IsLoggedIn)
                        LogOut(false, args.Message);
                }
                finally
                {
                    // Released in finally so a throwing LogOut does not leave the mutex held by
                    // this thread, which would make every later auth error return early.
                    _authMutex.ReleaseMutex();
                }
            };
        }

        /// <summary>
        /// Changes the password
        /// </summary>
        /// <returns>The change password.</returns>
        /// <param name="newPassword">New password.</param>
        /// <param name="callback">Callback.</param>
        public IAsyncResult ChangePasswordAsync(string newPassword, AsyncCallback callback)
        {
            return AsyncHelper.BeginExecute(() => ChangePassword(newPassword), callback, true);
        }

        /// <summary>
        /// Ends change password
        /// </summary>
        /// <param name="result">Result.</param>
        public void EndChangePasswordAsync(IAsyncResult result)
        {
            AsyncHelper.EndExecute(result);
        }

        /// <summary>
        /// Changes the password
        /// </summary>
        /// <param name="newPassword">New password.</param>
        public void ChangePassword(string newPassword)
        {
            try
            {
                // The stored password changes only on a 200 status; any other status that arrives
                // without an exception updates nothing and shows no notification.
                BaseResponse<ChangePasswordResponse> response = APIClient.ExecuteRequest(new ChangePasswordRequest { password = newPassword });
                if(response.meta.statusCode == (int)HttpStatusCode.OK)
                {
                    Loadable<Secure>.Instance.Pwd(newPassword);
                    NotificationManager.ShowAdHocNotification(L._("Your password has been updated successfully."), IconHint.Info);
                }
            }
            catch(Exception ex)
            {
                NotificationManager.ShowAdHocNotification(L._("Failed to change password") + Environment.NewLine + ex.Message, IconHint.ApiError);
                // After the failure notification the exception is rethrown so the caller, or the
                // asynchronous wrapper, still sees it.
                throw;
            }
        }

        /// <summary>
        /// Asynchronously logs in
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="email">Email.</param>
        /// <param name="pwd">Pwd.</param>
        /// <param name="callback">Callback.</param>
        public IAsyncResult LoginAsync(string email, string pwd, AsyncCallback callback = null)
        {
            return AsyncHelper.BeginExecute(() => Login(email, pwd), callback, true);
        }

        /// <summary>
        /// Ends an asynchronous login
        /// </summary>
        /// <param name="result">Result.</param>
        public void EndLoginAsync(IAsyncResult result)
        {
            AsyncHelper.EndExecute(result);
        }

        /// <summary>
        /// Logs in
        /// </summary>
        /// <param name="email">Email.</param>
        /// <param name="pwd">Pwd.</param>
        public void Login(string email, string pwd)
        {
            APIClient.EmailAddress = email;
            Loadable<Details>.Instance.EmailAddress = email;
            Loadable<Details>.SaveInstance();
            // Email and password are saved before the auth request runs; if EndExecute throws,
            // PostLoginSetup is skipped and these saved values remain.
            Loadable<Secure>.Instance.Pwd(pwd);
            Loadable<Secure>.SaveInstance();
            APIClient.EmailAddress = email;
            var request = new AuthRequest() { password = pwd };
            // Same Execute and EndExecute pair that APIClient.ExecuteRequest uses; the AuthRequest
            // hook stores the token when it completes.
            request.EndExecute(request.Execute(APIClient));
            PostLoginSetup();
        }

        /// <summary>
        /// Log out
        /// </summary>
        public void LogOut(bool userAction, string errorMessage = null)
        {
            //we can't call this on the caller, as that leads to recursrion
            if (userAction)
            {
                VPNController.DisconnectAsync();
            }

            //I don't think the api client ever gets recreated, so we need to kill the token and its stupid securey
            APIClient.EmailAddress = null;
            APIClient.Username = null;
            // The same client instance is reused after logout, so its identity is cleared here as
            // well as in storage.
            APIClient.Token = string.Empty.ToSecureString();

            //remove account data
            Loadable<Details>.Instance.Id = null;
            Loadable<Details>.Instance.Name = null;
            // With Username and, below, EncryptedToken cleared, IsLoggedIn reads false from here
            // on.
            Loadable<Details>.Instance.Username = null;
            Loadable<Details>.SaveInstance();

            //remove security
            Loadable<Secure>.Instance.PasswordSecure = null;
            Loadable<Secure>.Instance.EncryptedToken = null;

            //remove auto-login details
            Loadable<Secure>.Instance.EncryptedSSOToken = null;
            // Clearing the SSO token and its expiry means a later login starts without auto-login
            // data.
            Loadable<Secure>.Instance.SSOExpiryTimestamp = 0;

            //remove push token details
            Loadable<Secure>.Instance.EncryptedPushToken = null;
            Loadable<Secure>.Instance.PushTokenExpiryTimestamp = 0;
            Loadable<Secure>.Instance.PushChannel = null;

           
            // One save persists all of the Secure changes above.
            Loadable<Secure>.SaveInstance();

            //notify that we have logged out
            OnLoggedOut(userAction ? LogoutEventArgs.UserAction () : LogoutEventArgs.APIError(errorMessage));
        }

        /// <summary>
        /// Create an account
        /// </summary>
        /// <returns>The account.</returns>
        /// <param name="name">Name.</param>
        /// <param name="email">Email.</param>
        /// <param name="pwd">Pwd.</param>
        /// <param name="callback">Callback.</param>
        public IAsyncResult CreateAccountAsync(string name, string email, string pwd, AsyncCallback callback = null)
        {
            return AsyncHelper.BeginExecute(()=> CreateAccount(name, email, pwd), callback, true);
        }

        /// <summary>
        /// Ends an asynchronous call.
        /// </summary>
        /// <param name="result">Result.</param>
        public void EndCreateAccount(IAsyncResult result)
        {
            AsyncHelper.EndExecute(result);
        }

        /// <summary>
        /// Create an account
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="email">Email.</param>
        /// <param name="pwd">Pwd.</param>
        public void CreateAccount(string name, string email, string pwd)
        {
            APIClient.EmailAddress = email;
            Loadable<Details>.Instance.Name = name;
            Loadable<Details>.Instance.EmailAddress = email;
            Loadable<Secure>.Instance.Pwd(pwd);
            // Name, email and password are persisted before the server calls, so they are already
            // stored if the Conflict fallback below turns this into a login.
            Loadable<Details>.Instance.Save(string.Empty);
            Loadable<Secure>.Instance.Save(string.Empty);
            // The challenge token from this first request is required by the CreateAccountRequest
            // built next; the general response handler skips this response.
            var challenge = APIClient.ExecuteRequest(new GetAccountChallengeRequest());
            var request = new CreateAccountRequest()
            {
                name = name,
                challengeToken = challenge.Result.challengeToken,
                email = email,
                password = pwd,
                language = System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag
            };

            try
            {
                APIClient.ExecuteRequest(request);
            }
            catch (ApiException ex)
            {
                // A 409 Conflict sends the same credentials to Login, which runs PostLoginSetup
                // itself, hence the return; any other API error is rethrown.
                if (ex.StatusCode == (int)HttpStatusCode.Conflict)
                {
                    Login(email, pwd);
                    return;
                }
                throw;
            }

            PostLoginSetup();
        }

        /// <summary>
        /// Servers are fetched synchronously first, and any exception from that call propagates;
        /// the next three requests then run in parallel and failures among them are only logged.
        /// </summary>
        private void PostLoginSetup()
        {
            APIClient.EmailAddress = Loadable<Details>.Instance.EmailAddress;
            //get the updated servers
            APIClient.ExecuteRequest(new GetServerRequest());

            // Each Execute call starts its request immediately and returns an IAsyncResult;
            // WaitComplete then waits on all three.
            var tasks = new[]
            {
                new GetFavouriteRequest().Execute(APIClient), //get the favourites
                new GetQuickConnectRequest().Execute(APIClient), //get quick connects
                new GetSecretRequest().Execute(APIClient)
            };

            try
            {
                AsyncHelper.WaitComplete(tasks); //wait for the tasks to finish
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                //we don't want to stop the client from getting into the app
                //cause it got a 403 and did a logout while doing the login.
            }

            // The realtime connection is started only after the initial data loads have finished
            // or failed.
            RTMClient.StartConnectionIfValid();
        }

        /// <summary>
        /// Protected virtual so a subclass can change how the event is raised.
        /// </summary>
        protected virtual void OnAccountDataUpdated()
        {
            AccountDataUpdated?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Raised as the last step of LogOut, after every stored credential has been cleared and
        /// saved.
        /// </summary>
        protected virtual void OnLoggedOut(LogoutEventArgs args)
        {
            LoggedOut?.Invoke(this, args);
        }
    }
}
