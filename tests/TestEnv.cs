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
            // This walks up from the app directory to the folder holding the solution file; every
            // repository path is built from there.
            var dir = AppInfo.AppDirectory;
            while (!File.Exists(Path.Combine(dir, "Cyvinor.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            RepoRoot = dir;
            var data = Path.Combine(Path.GetTempPath(), "cyvinor-tests-" + Guid.NewGuid().ToString("N"));
            // These variables are set before anything reads them, since this constructor runs
            // before any test touches the app.
            Environment.SetEnvironmentVariable("UTILIZR_DATA_DIR", data);
            Environment.SetEnvironmentVariable("STANDIN_STATE_DIR", Path.Combine(data, "standin"));
            // The resources are laid in ../Resources beside the app directory, where the program
            // looks for them.
            var resources = Path.Combine(AppInfo.AppDirectory, "..", "Resources");
            Directory.CreateDirectory(resources);
            foreach (var file in Directory.GetFiles(Path.Combine(RepoRoot, "002_GUI", "Resources")))
                File.Copy(file, Path.Combine(resources, Path.GetFileName(file)), true);

            var port = FreePort();
            Server = new StandIn.Api.ApiServer(Path.Combine(RepoRoot, "stubs", "ApiServer", "data"));
            Server.Start(port);
            Utilizr.Loadable<VPNShared.Config>.Instance.ApiServiceUrl = "http://localhost:" + port;
        }

        /// <summary>
        /// This is deliberately empty: calling it is enough to run the static constructor once.
        /// </summary>
        public static void Init()
        {
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped before returning
            // so the caller can bind that port.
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
                // Standard error is read in the background while standard output is read to the
                // end, so neither pipe can fill up and stall the process.
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input ?? string.Empty);
                // Closing the input tells the process that no more commands will come.
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Standard error is appended after standard output, not interleaved with it.
                return output + error.Result;
            }
        }

        /// <summary>
        /// Lays a copy of the built bundle in root (GUI.Mac.app), its brand config pointing at an API stand-in of its own on
        /// root/api (the stand-in's data, servers.json through editServers), and the helper tool installed (root/state).
        /// </summary>
        public static StandIn.Api.ApiServer CopyBundle(string root, Func<string, string> editServers)
        {
            var bundle = Path.Combine(root, "GUI.Mac.app");
            var api = Directory.CreateDirectory(Path.Combine(root, "api", "updates")).Parent.FullName;
            Run("cp", string.Format("-r \"{0}\" \"{1}\"", Path.Combine(RepoRoot, "build", "GUI.Mac.app"), bundle));
            var data = Path.Combine(RepoRoot, "stubs", "ApiServer", "data");
            File.Copy(Path.Combine(data, "service.json"), Path.Combine(api, "service.json"));
            File.WriteAllText(Path.Combine(api, "servers.json"), editServers(File.ReadAllText(Path.Combine(data, "servers.json"))));
            var server = new StandIn.Api.ApiServer(api);
            server.Start(FreePort());
            var config = Path.Combine(bundle, "Contents", "Resources", "config.json");
            File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config), "localhost:[0-9]+", "localhost:" + server.Port));
            Directory.CreateDirectory(Path.Combine(root, "state"));
            // The helper is marked as installed, so the bundle does not stop at the helper prompt.
            File.WriteAllText(Path.Combine(root, "state", "helper.json"), "{ \"Installed\": true }");
            return server;
        }

        /// <summary>Runs the start script on the bundle that CopyBundle laid in root, with root/data as the app's data.</summary>
        public static string RunBundle(string root, string input)
        {
            return Run("bash", Path.Combine(RepoRoot, "stubs", "run"), input, new System.Collections.Generic.Dictionary<string, string>
            {
                ["BUNDLE"] = Path.Combine(root, "GUI.Mac.app"), ["UTILIZR_DATA_DIR"] = Path.Combine(root, "data"), ["STANDIN_STATE_DIR"] = Path.Combine(root, "state"),
            });
        }

        /// <summary>Waits for the next item, failing after a while.</summary>
        public static T Next<T>(System.Collections.Concurrent.BlockingCollection<T> items, int seconds = 10)
        {
            // TryTake takes milliseconds, so the seconds are multiplied by 1000.
            Assert.True(items.TryTake(out var item, seconds * 1000), "nothing arrived in time");
            return item;
        }
    }
}
