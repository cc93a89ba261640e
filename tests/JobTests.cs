/*
 * Drives the GUI as its console would, through the Gui helpers, and checks what results: the
 * printed window dumps, alerts and notifications, the URLs the program opens, the Loadable
 * singletons and the connections the helper stores. Most facts begin with Gui.StartSignedIn, which
 * marks the helper installed, disconnects, signs up a fresh account, clears the recent cities and
 * launches to the main window. Some start logged out at the login window. One runs a copied bundle
 * on a script of commands through TestEnv.RunBundle. Row numbers in the commands depend on the
 * city list and on whether a RECENT section is shown.
 */
using System.Linq;
using Engine.Mac;
using GUI.Mac;
using libVPNNative;
using Utilizr;
using VPNShared;
using Xunit;

namespace Tests
{
    /// <summary>The windows' jobs, driven as the console drives them, against the API and helper stand-ins.</summary>
    public class JobTests
    {
        public JobTests()
        {
            TestEnv.Init();
        }

        [Fact]
        public void SignIn_ChecksTheFormShowsTheServiceMessageAndOpensTheMainWindow()
        {
            // SignUp leaves a known account signed in, and logging it out makes Launch open the
            // login window, with the helper marked installed.
            var email = AccountTests.SignUp();
            VPNApp.AppState.LogOut(true);
            Gui.Launch(true);

            // A malformed email is refused by the form itself: the field error appears in the dump
            // and the login window stays key.
            var shown = Gui.Do("type emailField not-an-email", "type passwordField secret12", "click loginButton", "show");
            Assert.Contains("\"Please enter a valid email address\"", shown);
            Assert.IsType<LoginWindow>(Gui.KeyWindow);

            // Here the form is sent by clicking passwordField rather than loginButton. The wrong
            // password comes back from the service as an alert with an OK button, which
            // WaitForOutput polls the console for.
            Gui.Do("type emailField " + email, "type passwordField wrong-password", "click passwordField");
            Gui.WaitForOutput("ALERT: The email address or password is incorrect [OK]");

            // The password that SignUp used signs in, after which the main window becomes key.
            Gui.Do("type passwordField password1", "click passwordField");
            Gui.WaitFor(() => Gui.KeyWindow is MainWindow);
        }

        [Fact]
        public void CreateAccount_SwitchesTheFormAndSignsUp()
        {
            // Logging out first makes Launch start at the login window, whose form
            // createAccountButton then switches.
            if (VPNApp.AppState.IsLoggedIn)
                VPNApp.AppState.LogOut(true);
            Gui.Launch(true);

            // The switched form adds nameField, labels the submit button SIGN UP and offers Log In
            // to switch back.
            var shown = Gui.Do("click createAccountButton", "show");
            Assert.Contains("\"Create your account\"", shown);
            Assert.Contains("nameField: NSTextField", shown);
            Assert.Contains("\"SIGN UP\"", shown);
            Assert.Contains("\"Log In\"", shown);

            Gui.Do("type nameField New User", "type emailField new-user@example.org", "type passwordField secret12", "click loginButton");
            Gui.WaitFor(() => Gui.KeyWindow is MainWindow);
            Assert.Equal("New User", Loadable<Details>.Instance.Name);
        }

        [Fact]
        public void WebsitePages_OpenWithTheSsoQueryWhenSignedIn()
        {
            VPNApp.AppState.LogOut(true);
            Gui.Launch(true);
            // While signed out, the forgot-password page opens with no query string.
            Gui.Do("click forgotPassButton");
            Assert.Equal("https://www.cyvinor.com/forgot-password", Gui.LastOpenedUrl());

            Gui.StartSignedIn();
            // The AutoLoginRequest runs before SSOQueryParam is read. Each page opened below must
            // carry that value after a question mark: from the help button, the Help menu, the
            // banner and the account button alike.
            VPNApp.AppState.APIClient.ExecuteRequest(new AutoLoginRequest());
            var sso = "?" + Loadable<Secure>.Instance.SSOQueryParam;
            Gui.Do("click helpButton");
            Assert.Equal("https://www.cyvinor.com/help" + sso, Gui.LastOpenedUrl());
            Gui.Do("mainmenu Help/Cyvinor Help");
            Assert.Equal("https://www.cyvinor.com/help" + sso, Gui.LastOpenedUrl());
            Gui.Do("click BannerView");
            Assert.Equal("https://www.cyvinor.com/pricing" + sso, Gui.LastOpenedUrl());
            Gui.Do("click settingButton", "click accountButton");
            Assert.Equal("https://www.cyvinor.com/account" + sso, Gui.LastOpenedUrl());
        }

        [Fact]
        public void QuickConnect_ConnectsToTheChosenCity()
        {
            Gui.StartSignedIn();
            var shown = Gui.Show();
            // A new account shows three quick-connect flags, for Great Britain, France and the
            // Netherlands, so flagTwo leads to Paris.
            Assert.Contains("flagOne: NSButton image flag_gb_large", shown);
            Assert.Contains("flagTwo: NSButton image flag_fr_large", shown);
            Assert.Contains("flagThree: NSButton image flag_nl_large", shown);

            Gui.Do("click flagTwo", "click connectButton");

            // The title changes as soon as connectButton is clicked, while the connected status
            // comes later and has to be polled for.
            Assert.Contains("titleLabel: NSTextField \"Paris\"", Gui.Show());
            Gui.WaitToShow("\"CONNECTED TO PARIS\"");
        }

        [Fact]
        public void Locations_ListSearchFilterAndOpenCities()
        {
            Gui.StartSignedIn();
            Assert.Contains("\"UPGRADE NOW 30% OFF\"", Gui.Show());

            // The search UNI matches United Kingdom regardless of case, and the dump brackets the
            // matched part. Paris is filtered out.
            var shown = Gui.Do("type searchBar UNI", "show");
            Assert.Contains("row 0: subtitle \"[Uni]ted Kingdom\"", shown);
            Assert.Contains("title \"New York\"", shown);
            Assert.DoesNotContain("\"Paris\"", shown);

            // An empty search restores the full list, where row 2 is London. Opening London adds a
            // RECENT section, so London then sits at row 1, ahead of the ALL heading at row 2.
            Gui.Do("type searchBar ", "dblclick row 2");
            Assert.Contains("titleLabel: NSTextField \"London\"", Gui.Show());
            shown = Gui.WaitToShow("row 0: title \"RECENT\"");
            Assert.Contains("row 1: favImage image menu_fav_off | title \"London\"", shown);
            Assert.Contains("row 2: title \"ALL\"", shown);

            Gui.Do("click row 7");
            Assert.Contains("titleLabel: NSTextField \"Paris\"", Gui.Show());
            // Starring row 8 and then pressing favButton leaves a list whose first row is Tokyo
            // with its star on.
            Assert.Contains("row 0: favImage image menu_fav_on | title \"Tokyo\"", Gui.Do("click row 8 favImage", "click favButton", "show"));
        }

        [Fact]
        public void Favourites_StarTogglesTheCityOnTheServiceListsAndStatusMenu()
        {
            Gui.StartSignedIn();
            // StartSignedIn cleared the recent cities, so no RECENT section shifts the rows and
            // row 1 is Frankfurt.
            Gui.Do("click row 1 favImage");

            Assert.Contains("row 1: favImage image menu_fav_on | title \"Frankfurt\"", Gui.Show());
            // The star reaches the service asynchronously, so the service's favourites are polled
            // until they are exactly Frankfurt. The status menu then lists Frankfurt, disabled,
            // under Favourites.
            Gui.WaitFor(() => VPNApp.AppState.APIClient.ExecuteRequest(new GetFavouriteRequest()).Result.cities.SequenceEqual(new[] { "Frankfurt" }));
            Assert.Contains("  Favourites\n    Frankfurt [disabled]", Gui.Do("menu").Replace("\r", ""));

            // A second click on the same star removes it, both on screen and on the service.
            Gui.Do("click row 1 favImage");
            Assert.Contains("row 1: favImage image menu_fav_off | title \"Frankfurt\"", Gui.Show());
            Gui.WaitFor(() => VPNApp.AppState.APIClient.ExecuteRequest(new GetFavouriteRequest()).Result.cities.Count == 0);
        }

        [Fact]
        public void CityView_ConnectsDisconnectsAndOffersTheUpgradeForLockedCities()
        {
            Gui.StartSignedIn();
            Gui.Do("click row 0", "click connectButton");
            // The connecting title shows first. Once the helper's delayed connect completes, the
            // view shows the disconnect button, the connected light, the server name in capitals,
            // the resolved address and a duration still under one minute.
            Gui.WaitToShow("\"CONNECTING TO AMSTERDAM\"");

            Gui.WaitToShow("\"DISCONNECT\"", "statusTitle: ClickableLabel \"CONNECTED TO AMSTERDAM\"", "lightImage: ClickableImageView image light_connected",
                "serverLabel: NSTextField \"AMSTERDAM.VPN.TEST\"", "ipLabel: NSTextField \"127.0.0.1\"", "durationLabel: NSTextField \"00:00:");

            // Clicking connectButton while connected disconnects, and the button's title returns
            // to CONNECT.
            Gui.Do("click connectButton");
            Gui.WaitToShow("\"NOT CONNECTED\"", "title: NSTextField \"CONNECT\"");

            // Row 4 is a city this account may not use, so the view offers the upgrade instead.
            // Clicking connectButton then only opens the pricing page and leaves the controller
            // out of CONNECTING.
            var shown = Gui.Do("click row 4", "show");
            Assert.Contains("upgradeMessageLbl: NSTextField \"To connect to this server location, you need to upgrade your Cyvinor account.\"\n", shown.Replace("\r", ""));
            Assert.Contains("discountLabel: NSTextField \"GET 30% OFF TODAY\"\n", shown.Replace("\r", ""));
            Assert.Contains("\"UPGRADE\"", shown);
            Gui.Do("click connectButton");
            Assert.StartsWith("https://www.cyvinor.com/pricing", Gui.LastOpenedUrl());
            Assert.False(VPNApp.AppState.VPNController.ConnectionState == ConnectionState.CONNECTING);
        }

        [Fact]
        public void CityView_StaysUpWhenTheServerNameDoesNotResolve()
        {
            // Each run copies the bundle under its own temporary folder, with Amsterdam's host
            // renamed into the reserved .invalid domain so that its lookup fails.
            var root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cyvinor-dns-" + System.Guid.NewGuid().ToString("N"));
            var server = TestEnv.CopyBundle(root, servers => servers.Replace("amsterdam.vpn.test", "amsterdam.invalid"));
            try
            {
                // The script signs up a new account, waits, and connects to row 0. The view must
                // still reach CONNECTED TO AMSTERDAM, with N/A where the address would be.
                var output = TestEnv.RunBundle(root, "click createAccountButton\ntype nameField Ann\ntype emailField ann@example.com\n" +
                    "type passwordField secret12\nclick loginButton\nwait 6\nclick row 0\nclick connectButton\nwait 4\nshow\nmenu Exit\n");

                Assert.Contains("statusTitle: ClickableLabel \"CONNECTED TO AMSTERDAM\"", output);
                Assert.Contains("ipLabel: NSTextField \"N/A\"", output);
            }
            finally
            {
                // Stops what CopyBundle started, also when an assertion above fails.
                server.Stop();
            }
        }

        [Fact]
        public void Toolbar_ShowsTheConnectedCityHomeAndSettings()
        {
            Gui.StartSignedIn();
            Gui.Do("click row 2", "click connectButton");
            Gui.WaitToShow("\"CONNECTED TO LONDON\"");

            // The home button shows the quick-connect flags. The status title and the light both
            // open the connected city, and settingButton opens the account settings.
            Gui.Do("click homeButton");
            Assert.Contains("flagOne: NSButton", Gui.Show());
            Gui.Do("click statusTitle");
            Assert.Contains("titleLabel: NSTextField \"London\"", Gui.Show());
            Gui.Do("click settingButton");
            Assert.Contains("emailLabel: NSTextField", Gui.Show());
            Gui.Do("click homeButton", "click lightImage");
            Assert.Contains("titleLabel: NSTextField \"London\"", Gui.Show());
        }

        [Fact]
        public void Settings_SaveTheChoicesChangeThePasswordAndLogOut()
        {
            // Settings is a shared singleton, so the finally block puts back the choices that
            // ChooseSettings changes, even when one of its assertions fails.
            var email = Gui.StartSignedIn();

            try
            {
                ChooseSettings(email);
            }
            finally
            {
                var settings = Loadable<Settings>.Instance;
                settings.Protocol = ConnectionType.Tcp;
                settings.ShowNotifications = settings.ShowAtStartup = true;
                settings.RunAtStartup = settings.ConnectAtStartup = false;
            }
        }

        static void ChooseSettings(string email)
        {
            // A newly signed-up account shows its email and the free-trial plan.
            var shown = Gui.Do("click settingButton", "show");
            Assert.Contains("emailLabel: NSTextField \"" + email + "\"", shown);
            Assert.Contains("planLabel: NSTextField \"Cyvinor Free Trial Plan\"", shown);
            // The expected values follow these commands in order: Udp, run at startup on, show at
            // startup off, connect at startup on, Paris as the startup city and notifications off.
            // Turning run at startup on must also leave a login-item file in the state folder.
            Gui.Do("select protocolPopup Udp", "click runStartupCheck", "click showStartupCheck", "click autoConnectCheck",
                "select connecToPopup PARIS", "click notifConnectCheck");
            var settings = Loadable<Settings>.Instance;
            Assert.Equal(new object[] { ConnectionType.Udp, true, false, true, "Paris", false },
                new object[] { settings.Protocol, settings.RunAtStartup, settings.ShowAtStartup, settings.ConnectAtStartup, settings.StartupCityName, settings.ShowNotifications });
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Foundation.StandInState.Directory, "loginitems", "com.pelsarex.vpn.LaunchHelper")));

            // A mismatched confirmation gives an alert at once. A matching one changes the
            // password on the service, which a notification reports, and then the password field
            // is emptied.
            Assert.Contains("ALERT: Passwords do not match [OK]", Gui.Do("type passwordField secret34", "type confirmPasswordField secret35", "click updatePasswordButton"));
            Gui.Do("type confirmPasswordField secret34", "click updatePasswordButton");
            Gui.WaitForOutput("NOTIFICATION: Cyvinor: Your password has been updated successfully.");
            Gui.WaitFor(() => !Gui.Show().Contains("passwordField: NSSecureTextField \"*"));

            // With Udp chosen, the connection the helper stores for the next connect uses
            // IPSec_UDP.
            Gui.Do("click homeButton", "click row 6", "click connectButton");
            Gui.WaitFor(() => VPNApp.AppState.VPNController.IsConnected);
            Assert.Equal(VPNConnectionType.IPSec_UDP, VPNHelperClient.WithState(s => s.Connections["Cyvinor"].Type));

            // Logging out from the settings ends at the login window.
            Gui.Do("click settingButton", "click logoutButton");
            Gui.WaitFor(() => Gui.KeyWindow is LoginWindow);
        }
    }
}
