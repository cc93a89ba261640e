using System;
using System.IO;
using Utilizr.Info;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Points the app's data and the stand-ins' state at a temporary folder, lays the app's resources where the
    /// program finds them, and hosts the API stand-in on a free port.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string RepoRoot;
        public static readonly StandIn.Api.ApiServer Server;

        static TestEnv()
        {
            var dir = AppInfo.AppDirectory;
            while (!File.Exists(Path.Combine(dir, "Cyvinor.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            RepoRoot = dir;
            var data = Path.Combine(Path.GetTempPath(), "cyvinor-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UTILIZR_DATA_DIR", data);
            Environment.SetEnvironmentVariable("STANDIN_STATE_DIR", Path.Combine(data, "standin"));
            var resources = Path.Combine(AppInfo.AppDirectory, "..", "Resources");
            Directory.CreateDirectory(resources);
            foreach (var file in Directory.GetFiles(Path.Combine(RepoRoot, "002_GUI", "Resources")))
                File.Copy(file, Path.Combine(resources, Path.GetFileName(file)), true);

            var port = FreePort();
            Server = new StandIn.Api.ApiServer(Path.Combine(RepoRoot, "stubs", "ApiServer", "data"));
            Server.Start(port);
            Utilizr.Loadable<VPNShared.Config>.Instance.ApiServiceUrl = "http://localhost:" + port;
        }

        public static void Init()
        {
        }

        public static int FreePort()
        {
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            var port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        /// <summary>Runs a command to its end and returns its output.</summary>
        public static string Run(string command, string arguments, string input = null, System.Collections.Generic.IDictionary<string, string> environment = null)
        {
            var info = new System.Diagnostics.ProcessStartInfo(command, arguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            foreach (var pair in environment ?? new System.Collections.Generic.Dictionary<string, string>())
                info.EnvironmentVariables[pair.Key] = pair.Value;
            using (var process = System.Diagnostics.Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input ?? string.Empty);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }

        /// <summary>Waits for the next item, failing after a while.</summary>
        public static T Next<T>(System.Collections.Concurrent.BlockingCollection<T> items, int seconds = 10)
        {
            Assert.True(items.TryTake(out var item, seconds * 1000), "nothing arrived in time");
            return item;
        }
    }
}
