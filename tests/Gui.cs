using System;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using Foundation;
using GUI.Mac;
using Xunit;

namespace Tests
{
    /// <summary>Drives the program as its start and its console do, and reads what it prints.</summary>
    public static class Gui
    {
        static readonly StringWriter Output = new StringWriter();

        /// <summary>
        /// The name is unique per run, so runs never read each other's recorded URLs.
        /// </summary>
        static readonly string OpenedUrls = Path.Combine(Path.GetTempPath(), "opened-" + Guid.NewGuid().ToString("N"));

        static Gui()
        {
            TestEnv.Init();
            // The writer is synchronized because the program and the test write from different
            // threads.
            Console.SetOut(TextWriter.Synchronized(Output));
            var bin = Directory.CreateDirectory(OpenedUrls + "-bin").FullName;
            // This `open` appends its first argument to the OpenedUrls file. Put first on PATH, it
            // takes the program's `open` calls.
            File.WriteAllText(Path.Combine(bin, "open"), "#!/bin/sh\necho \"$1\" >> " + OpenedUrls + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "open")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>The URL that the program opened last (the test's own `open` records them).</summary>
        public static string LastOpenedUrl()
        {
            WaitFor(() => File.Exists(OpenedUrls));
            // The pause lets a burst of opens finish writing. Deleting the file makes the next
            // call wait for a new URL.
            Thread.Sleep(200);
            var lines = File.ReadAllLines(OpenedUrls);
            File.Delete(OpenedUrls);
            return lines[lines.Length - 1];
        }

        /// <summary>Starts signed in to a new account, the helper installed and nothing connected: the main window.</summary>
        public static string StartSignedIn()
        {
            libVPNNative.VPNHelperClient.WithState(s => s.Installed = true);
            var controller = Engine.Mac.VPNApp.AppState.VPNController;
            // Any connection attempt left running by an earlier test is waited out before
            // disconnecting.
            WaitFor(() => controller.ConnectionState != VPNShared.ConnectionState.CONNECTING);
            if (controller.IsConnected)
            {
                controller.DisconnectAsync();
                WaitFor(() => !controller.IsConnected);
            }
            var email = AccountTests.SignUp();
            // The main window then starts with no recent cities.
            Utilizr.Loadable<VPNShared.Recents>.Instance.CityNames.Clear();
            Launch(true);
            Assert.IsType<MainWindow>(KeyWindow);
            return email;
        }

        /// <summary>Waits until the program has printed the text (an alert, a notification).</summary>
        public static string WaitForOutput(string text)
        {
            var all = string.Empty;
            // Output piles up across polls because TakeOutput empties the buffer each time.
            // Everything seen is returned.
            WaitFor(() => (all += TakeOutput()).Contains(text));
            return all;
        }

        public static string Show()
        {
            return Do("show");
        }

        /// <summary>Waits until the key window shows all the texts.</summary>
        public static string WaitToShow(params string[] texts)
        {
            var shown = string.Empty;
            // Carriage returns are dropped so the texts match with plain newlines.
            WaitFor(() => texts.All((shown = Show().Replace("\r", string.Empty)).Contains));
            return shown;
        }

        /// <summary>Waits until the status-bar menu shows all the texts.</summary>
        public static string WaitForMenu(params string[] texts)
        {
            var menu = string.Empty;
            WaitFor(() => texts.All((menu = Do("menu").Replace("\r", string.Empty)).Contains));
            return menu;
        }

        public static NSWindow KeyWindow
        {
            get { return NSApplication.SharedApplication.KeyWindow; }
        }

        /// <summary>What Main does after the helper check: the main nib, then DidFinishLaunching.</summary>
        public static void Launch(bool helperInstalled)
        {
            TakeOutput();
            NibLoader.Load("MainMenu", NSApplication.SharedApplication);
            MainClass.InstalledHelper = helperInstalled;
            NSApplication.SharedApplication.Delegate.DidFinishLaunching(new NSNotification());
        }

        public static string TakeOutput()
        {
            lock (Output)
            {
                var text = Output.ToString();
                Output.GetStringBuilder().Clear();
                return text;
            }
        }

        /// <summary>Runs console commands and returns what was printed since the last call.</summary>
        public static string Do(params string[] commands)
        {
            foreach (var command in commands)
                NSApplication.Execute(command);
            return TakeOutput();
        }

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            // The condition is polled every 50 ms, so the default 10 seconds allows 200 polls. It
            // is then checked once more for the assert.
            for (var i = 0; i < seconds * 20 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition(), "the condition did not hold in time");
        }
    }
}
