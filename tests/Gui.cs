using System;
using System.IO;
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

        static Gui()
        {
            TestEnv.Init();
            Console.SetOut(TextWriter.Synchronized(Output));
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
            for (var i = 0; i < seconds * 20 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition(), "the condition did not hold in time");
        }
    }
}
