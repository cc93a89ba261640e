/*
 * Checks the app's launch path: signed out it should open the login window, signed in it should
 * open the main window and status item, and it should offer a helper-install prompt that installs
 * the helper when approved. Gui.Launch restarts the app in-process each time, so each step sees
 * the state left by the step before.
 */
using System.IO;
using System.Linq;
using AppKit;
using Engine.Mac;
using GUI.Mac;
using libVPNNative;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        public StartTests()
        {
            TestEnv.Init();
        }

        [Fact]
        public void Start_ShowsTheLoginWindowSignedOutAndTheMainWindowSignedIn()
        {
            // Another test may have left a signed-in account behind, so the app is logged out
            // first.
            if (VPNApp.AppState.IsLoggedIn)
                VPNApp.AppState.LogOut(true);

            Gui.Launch(true);

            Assert.IsType<LoginWindow>(Gui.KeyWindow);
            // Flattens every submenu item of the main menu, so the check finds "Quit" and finds no
            // assembly name in any title.
            var menuTitles = NSApplication.SharedApplication.MainMenu.ItemArray().SelectMany(i => i.Submenu.ItemArray()).Select(i => i.Title).ToList();
            Assert.Contains("Quit Cyvinor", menuTitles);
            Assert.DoesNotContain(menuTitles, t => t.Contains("GUI.Mac"));
            Assert.Contains("\"Log in to your account\"", Gui.Do("show"));

            AccountTests.SignUp();
            Gui.Launch(true);

            Assert.IsType<MainWindow>(Gui.KeyWindow);
            Assert.NotNull(NSStatusBar.SystemStatusBar.Item);
            var shown = Gui.Do("show");
            Assert.Contains("statusTitle: ClickableLabel \"NOT CONNECTED\"", shown);
            Assert.Contains("\"Paris\"", shown);
        }

        [Fact]
        public void HelperPrompt_InstallsTheHelperOnApprovalAndGoesOn()
        {
            VPNHelperClient.WithState(s => s.Installed = false);
            // Queues two answers on console input, "n" and then "y", for whatever reads from it
            // during this launch.
            System.Console.SetIn(new StringReader("n\ny\n"));

            Gui.Launch(Setup.InstallVPNHelperTool());

            Assert.IsType<Window.HelperWindow>(Gui.KeyWindow);
            Gui.Do("click installButton");
            // Clicking install should mark the helper installed both in the program and in the
            // helper client's state, then move past the helper window.
            Assert.True(MainClass.InstalledHelper);
            Assert.True(VPNHelperClient.WithState(s => s.Installed));
            Assert.IsNotType<Window.HelperWindow>(Gui.KeyWindow);
        }
    }
}
