/*
 * Drives the running app through the Gui helpers, which send text commands such as "menu X" or
 * "click name" and read back the rendered menu, windows, alerts and notifications, then checks the
 * results against VPNApp.AppState and the Loadable singletons. Settings and other Loadable
 * instances live for the whole test run, so each test that changes a setting puts it back in a
 * finally block. The last test works differently: it copies the built bundle into a temporary
 * root, runs it as its own process with a scripted command list, and searches the captured output.
 */
using System.IO;
using System.Linq;
using Engine.Mac;
using Foundation;
using GUI.Mac;
using StandIn.Api;
using Utilizr;
using VPNShared;
using Xunit;

namespace Tests
{
    /// <summary>Status-bar menu, software update, notifications, session upkeep and launch at login.</summary>
    public class SessionTests
    {
        public SessionTests()
        {
            // Init has an empty body, so calling it only forces TestEnv's static constructor to
            // run. That constructor sets the data folders, copies the resources and starts the API
            // server before any app state is touched.
            TestEnv.Init();
        }

        /// <summary>
        /// Read through AppState on every access instead of being kept in a field.
        /// </summary>
        static IVPNController Controller
        {
            get { return VPNApp.AppState.VPNController; }
        }

        [Fact]
        public void StatusMenu_FollowsTheConnectionAndDoesItsItems()
        {
            Gui.StartSignedIn();
            // Single throws unless exactly one city is named London, so the test also checks that
            // the server list groups cities.
            Loadable<Favourites>.Instance.Add(ServerList.Instance.Cities.Single(c => c.City == "London"));
            // The menu text indents each level by two spaces and marks disabled items with
            // "[disabled]". Carriage returns are stripped so the expected text, which uses only
            // newlines, matches.
            Assert.Contains("  Connect\n  Disconnect [disabled]\n  Favourites\n    London\n", Gui.Do("menu").Replace("\r", ""));

            Gui.Do("menu Favourites/London");
            // Once connected, the menu should show both fragments: a running elapsed-time line, an
            // item marked on and disabled, an enabled Disconnect, and London marked on.
            Gui.WaitForMenu("  Connected 00:00:", "[on] [disabled]\n  Disconnect\n  Favourites\n    London [on]\n");

            Gui.Do("menu Disconnect");
            Gui.WaitForMenu("  Connect\n  Disconnect [disabled]\n");
            // Nothing is chosen before Connect, so the London check below shows that the menu
            // reconnects to the last city.
            Gui.Do("menu Connect");
            Gui.WaitFor(() => Controller.IsConnected);
            Assert.Equal("London", Controller.CurrentServer().City);

            // Gui.Do accepts several commands. After the settings window opens, "show" dumps its
            // controls as "name: Type".
            Assert.Contains("emailLabel: NSTextField", Gui.Do("menu Cyvinor Settings", "show"));
            Assert.Contains("ABOUT: Cyvinor 1.0.65", Gui.Do("menu About"));
            Gui.Do("menu Check For Updates..");
            Gui.WaitForOutput("ALERT: Cyvinor is up to date [OK]");
            // The test expects the "internal" stream to make the check fail with the error alert.
            // The finally block restores "live" because later tests share the same Settings
            // instance.
            Loadable<Settings>.Instance.ReleaseStream = "internal";
            try
            {
                Gui.Do("menu Check For Updates..");
                Gui.WaitForOutput("ALERT: Update failed. Please try again later. [OK]");
            }
            finally
            {
                Loadable<Settings>.Instance.ReleaseStream = "live";
            }
        }

        [Fact]
        public void Notifications_ShowConnectionChangesOnlyWhileSwitchedOn()
        {
            Gui.StartSignedIn();
            // Row 0 is expected to be Amsterdam, so a notification naming it is expected.
            Gui.Do("click row 0", "click connectButton");
            Gui.WaitForOutput("NOTIFICATION: Cyvinor: Connected to Amsterdam");

            // Clicking the checkbox switches notifications off and changes the shared setting,
            // which the finally block restores.
            Gui.Do("click settingButton", "click notifConnectCheck");
            try
            {
                Gui.WaitForMenu("  Disconnect\n");
                Gui.Do("menu Disconnect");
                Gui.WaitFor(() => Controller.ConnectionState == ConnectionState.DISCONNECTED);
                // The test can't wait for something that never happens, so it sleeps briefly to
                // let a late notification arrive before checking that none did.
                System.Threading.Thread.Sleep(300);
                Assert.DoesNotContain("NOTIFICATION", Gui.TakeOutput());
            }
            finally
            {
                Loadable<Settings>.Instance.ShowNotifications = true;
            }
        }

        [Fact]
        public void SessionUpkeep_FollowsTheWindowTheRealtimeChannelAndTheService()
        {
            var email = Gui.StartSignedIn();
            var window = Gui.KeyWindow;
            var rtm = VPNApp.AppState.RTMClient;
            Gui.WaitFor(() => rtm.IsConnected);

            // Minimizing the window drops the realtime connection at once, so this check needs no
            // wait. Bringing the window back reconnects later, so that step uses WaitFor.
            window.Miniaturize(null);
            Assert.False(rtm.IsConnected);
            window.MakeKeyAndOrderFront(null);
            Gui.WaitFor(() => rtm.IsConnected);

            Assert.Contains("\"UPGRADE NOW 30% OFF\"", Gui.Show());
            // The plan changes only on the API server. The banner disappearing therefore shows the
            // open session picking up account changes without a relaunch.
            TestEnv.Server.SetPlan(email, "premium");
            Gui.WaitFor(() => !Gui.Show().Contains("UPGRADE NOW"));

            window.Close();
            Assert.False(rtm.IsConnected);
            // A second client logs in with the same email while the window is closed. The test
            // expects this to end this app's session, which shows up when the window returns.
            new APIClient(null, VPNApp.AppState.APIClient.ServiceUrl, email, string.Empty.ToSecureString(), "other")
                .ExecuteRequest(new AuthRequest { password = "password1" });
            window.MakeKeyAndOrderFront(null);
            Gui.WaitForOutput("ALERT: Your session has expired, please log in again [OK]");
            Assert.IsType<LoginWindow>(Gui.KeyWindow);
        }

        [Fact]
        public void LaunchAtLogin_KeepsTheWindowHiddenConnectsAndLetsTheHelperGo()
        {
            Gui.StartSignedIn();
            Gui.KeyWindow.Close();
            var settings = Loadable<Settings>.Instance;
            // Together these settings mean: start at login, stay hidden, and connect to Paris.
            settings.RunAtStartup = settings.ConnectAtStartup = true;
            settings.ShowAtStartup = false;
            settings.StartupCityName = "Paris";
            // This file, placed in the running-apps folder, marks the launch helper as running.
            // The app is expected to delete it, which is the "lets the helper go" part.
            var registration = Path.Combine(AppKit.NSWorkspace.RunningAppsDirectory, "com.pelsarex.vpn.LaunchHelper");
            Directory.CreateDirectory(AppKit.NSWorkspace.RunningAppsDirectory);
            File.WriteAllText(registration, string.Empty);
            try
            {
                Gui.Launch(true);

                Assert.Null(Gui.KeyWindow);
                Assert.False(File.Exists(registration));
                // The helper should also be registered as a login item under the state folder.
                Assert.True(File.Exists(Path.Combine(StandInState.Directory, "loginitems", "com.pelsarex.vpn.LaunchHelper")));
                Gui.WaitFor(() => Controller.IsConnected);
                Assert.Equal("Paris", Controller.CurrentServer().City);
            }
            finally
            {
                settings.RunAtStartup = settings.ConnectAtStartup = false;
                settings.ShowAtStartup = true;
            }
        }

        [Fact]
        public void SoftwareUpdate_RefusesAnArchiveThatDoesNotMatchItsPublishedHash()
        {
            var beta = VPNApp.AppState.APIClient.ExecuteRequest(new GetVersionRequest()).Result.beta;
            beta.sha256 = new string('0', 64);

            // Assert.Throws requires the exact type, so Update must throw a plain Exception with
            // this message, not a subclass.
            var error = Assert.Throws<System.Exception>(() => new MacUpdateHandler().Update(beta));
            Assert.Equal("Update file does not match its published hash", error.Message);
        }

        [Fact]
        public void SoftwareUpdate_ReplacesTheBundleRestartsAndComesBackConnected()
        {
            // A fresh folder per run keeps copies of the bundle from clashing.
            var root = Path.Combine(Path.GetTempPath(), "cyvinor-update-" + System.Guid.NewGuid().ToString("N"));
            var bundle = Path.Combine(root, "GUI.Mac.app");
            // The identity edit leaves servers.json unchanged. The returned server is the copy's
            // own API and is stopped in the finally block.
            var server = TestEnv.CopyBundle(root, servers => servers);
            // Packs the copied bundle's Contents as version 1.0.66 into the updates folder that
            // the copy's API server was given.
            TestEnv.Run("tar", string.Format("-czf \"{0}\" -C \"{1}\" Contents", Path.Combine(root, "api", "updates", "Cyvinor-1.0.66.tar.gz"), bundle));
            Directory.CreateDirectory(Path.Combine(root, "data", "Cyvinor"));
            // Starts the copy on the beta stream so that its update check finds the packed
            // archive.
            File.WriteAllText(Path.Combine(root, "data", "Cyvinor", "Settings.json"), "{ \"ReleaseStream\": \"beta\" }");
            try
            {
                var output = TestEnv.RunBundle(root,
                    "click createAccountButton\ntype nameField Ann\ntype emailField ann@example.com\ntype passwordField secret12\n" +
                    "click loginButton\nwait 6\nclick flagOne\nclick connectButton\nwait 3\nmenu Check For Updates..\nwait 15\nshow\nmenu\nmenu Exit\n");

                // Finds where the bundle's executable path shows up in the output, then the first
                // MainWindow dump after it. Only the relaunched app's output is checked, and the
                // whole output is passed as the failure message.
                var relaunched = output.IndexOf(Path.Combine(bundle, "Contents", "MonoBundle", "GUI.Mac.exe"));
                relaunched = relaunched < 0 ? -1 : output.IndexOf("== MainWindow", relaunched);
                Assert.True(relaunched > 0, output);
                var shown = output.Substring(relaunched);
                Assert.Contains("statusTitle: ClickableLabel \"CONNECTED TO LONDON\"", shown);
                Assert.Contains("  Connected 00:00:", shown);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
