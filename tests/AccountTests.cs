using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Engine.Mac;
using Utilizr;
using VPNShared;
using VPNShared.Servers;
using VPNShared.SoftwareUpdate;
using VPNShared.Website;
using Xunit;

namespace Tests
{
    public class AccountTests
    {
        const string PASSWORD = "password1";

        public AccountTests()
        {
            TestEnv.Init();
        }

        static AppState AppState
        {
            get { return VPNApp.AppState; }
        }

        /// <summary>Creates an account on the service through AppState, which signs in to it.</summary>
        public static string SignUp()
        {
            var email = "user-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            if (AppState.IsLoggedIn)
                AppState.LogOut(true);
            AppState.RTMClient.StopConnection();
            AppState.CreateAccount("Test User", email, PASSWORD);
            return email;
        }

        static BaseResponse<T> Execute<T>(AbstractRequest<T> request)
        {
            return AppState.APIClient.ExecuteRequest(request);
        }

        [Fact]
        public void Account_SignsUpOutAndInWithTheServiceRules()
        {
            var logouts = new BlockingCollection<LogoutEventArgs>();
            AppState.LoggedOut += (s, e) => logouts.Add(e);
            var email = SignUp();

            Assert.True(AppState.IsLoggedIn);
            Assert.Equal(email, Loadable<Details>.Instance.EmailAddress);
            Assert.Equal(7, ServerList.Instance.Servers.Count);
            Assert.Equal(new[] { "London", "Paris" }, Loadable<QuickConnects>.Instance.QuickConnectCities.Select(c => c.City));
            Assert.Equal("cyvinor-stand-in-psk", Loadable<Keys>.Instance.CiscoPresharedKey);
            Assert.True(Loadable<Account>.Instance.IsTrial);

            AppState.LogOut(true);
            Assert.False(AppState.IsLoggedIn);
            Assert.Equal(LogoutReason.User, TestEnv.Next(logouts).Reason);

            var wrong = Assert.Throws<ApiException>(() => AppState.Login(email, "wrong-password"));
            Assert.Equal("The email address or password is incorrect", wrong.Message);
            Assert.False(AppState.IsLoggedIn);

            AppState.CreateAccount("Test User", email, PASSWORD);
            Assert.True(AppState.IsLoggedIn);
            Assert.Equal(email, Loadable<Details>.Instance.EmailAddress);
        }

        [Fact]
        public void Service401_SignsOutWithTheServiceMessage()
        {
            var email = SignUp();
            var logouts = new BlockingCollection<LogoutEventArgs>();
            AppState.LoggedOut += (s, e) => logouts.Add(e);

            var otherClient = new APIClient(null, AppState.APIClient.ServiceUrl, email, string.Empty.ToSecureString(), "other");
            otherClient.ExecuteRequest(new AuthRequest { password = PASSWORD });

            Assert.Throws<ApiException>(() => Execute(new GetAccountRequest()));
            var logout = TestEnv.Next(logouts);
            Assert.Equal(LogoutReason.Server, logout.Reason);
            Assert.Equal("Your session has expired, please log in again", logout.Message);
            Assert.False(AppState.IsLoggedIn);
        }

        [Fact]
        public void ChangePassword_NotifiesSuccessAndFailure()
        {
            var email = SignUp();
            var notifications = new BlockingCollection<string>();
            AppState.NotificationManager.ShowTrayNotification += (s, e) => notifications.Add(e.Text);

            AppState.ChangePassword("new-password");
            Assert.Equal("Your password has been updated successfully.", TestEnv.Next(notifications));

            Assert.Throws<ApiException>(() => AppState.ChangePassword("123"));
            Assert.StartsWith("Failed to change password", TestEnv.Next(notifications));

            AppState.LogOut(true);
            AppState.Login(email, "new-password");
            Assert.True(AppState.IsLoggedIn);
        }

        [Fact]
        public void Favourites_ReachTheServiceAndOtherClientsReachTheRealtimeChannel()
        {
            var email = SignUp();
            var paris = ServerList.Instance.Cities.Single(c => c.City == "Paris");
            var realtime = new BlockingCollection<string>();
            AppState.RTMClient.FavouriteAdded += m => realtime.Add(m);
            for (var i = 0; i < 50 && !AppState.RTMClient.IsConnected; i++)
                Thread.Sleep(100);

            Loadable<Favourites>.Instance.Add(paris);
            Assert.Contains("\"Paris\"", TestEnv.Next(realtime));
            Assert.Equal(new[] { "Paris" }, Execute(new GetFavouriteRequest()).Result.cities);

            Loadable<Favourites>.Instance.Remove(paris);
            for (var i = 0; i < 50 && Execute(new GetFavouriteRequest()).Result.cities.Count > 0; i++)
                Thread.Sleep(100);
            Assert.Empty(Execute(new GetFavouriteRequest()).Result.cities);

            var otherClient = new APIClient(null, AppState.APIClient.ServiceUrl, email, AppState.APIClient.Token, "other");
            otherClient.ExecuteRequest(new PutFavouriteRequest { name = "Tokyo" });
            Assert.Contains("\"Tokyo\"", TestEnv.Next(realtime));
        }

        [Fact]
        public void PlanChangedOnTheService_ReachesAccountThroughTheRealtimeChannel()
        {
            var email = SignUp();
            var updated = new BlockingCollection<string>();
            AppState.AccountDataUpdated += (s, e) => updated.Add(Loadable<Account>.Instance.PlanCode);
            var tokyo = ServerList.Instance.Cities.Single(c => c.City == "Tokyo");
            Assert.False(tokyo.CanUseWithPlan);
            for (var i = 0; i < 50 && !AppState.RTMClient.IsConnected; i++)
                Thread.Sleep(100);

            TestEnv.Server.SetPlan(email, "premium");

            while (TestEnv.Next(updated) != "premium")
            {
            }
            Assert.False(Loadable<Account>.Instance.IsTrial);
            Assert.True(ServerList.Instance.Cities.Single(c => c.City == "Tokyo").CanUseWithPlan);
        }

        [Fact]
        public void Links_OpenEachPageSignedInThroughSso()
        {
            SignUp();
            Assert.Equal("https://www.cyvinor.com/help", AppState.WebsiteLinks.GetUrl(VPN_URL.HELP));

            Execute(new AutoLoginRequest());

            var sso = "?" + Loadable<Secure>.Instance.SSOQueryParam;
            Assert.StartsWith("?sso=", sso);
            Assert.Equal("https://www.cyvinor.com/forgot-password" + sso, AppState.WebsiteLinks.GetUrl(VPN_URL.FORGOT_PASSWORD));
            Assert.Equal("https://www.cyvinor.com/account" + sso, AppState.WebsiteLinks.GetUrl(VPN_URL.ACCOUNT));
            Assert.Equal("https://www.cyvinor.com/pricing" + sso, AppState.WebsiteLinks.GetUrl(VPN_URL.UPGRADE));

            AppState.LogOut(true);
            Assert.Equal("https://www.cyvinor.com/pricing", AppState.WebsiteLinks.GetUrl(VPN_URL.UPGRADE));
        }

        [Fact]
        public void UpdateCheck_ComparesTheStreamsVersionAndHandsNewerOnesToTheHandler()
        {
            var results = new BlockingCollection<string>();
            var manager = AppState.UpdateManager;
            manager.NoUpdateRequired += (s, userAction) => results.Add("none " + userAction);
            manager.UpdateStatusChanged += (s, e) => results.Add(e.Status);
            manager.UpdateFailed += (s, e, userAction) => results.Add("failed " + userAction + " " + e.Message);

            Assert.NotNull(manager.CheckForUpdatesAsync("live", true, null));
            Assert.Equal("none True", TestEnv.Next(results));

            for (var i = 0; i < 50 && manager.CheckForUpdatesAsync("internal", false, null) == null; i++)
                Thread.Sleep(100);
            Assert.Equal("failed False The remote server returned an error: (404) No such update Cyvinor-1.0.67.tar.gz.", TestEnv.Next(results));
        }
    }
}
