/*
 * Runs a self-update: it downloads the update archive, checks its SHA-256 against the published
 * value, extracts it over the app's Contents folder, then kills this process and relaunches the
 * app through the helper's shell. BeginUpdate runs the same steps on AsyncHelper, and any failure
 * is logged under UPDATES and rethrown. Progress is reported through UpdateStatusChanged, as a
 * fraction from 0 to 1 while downloading and at fixed points (0, 0.3, 0.6, 0.9) while extracting.
 */
using System;
using Utilizr.Async;
using System.Threading;
using System.Net;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using GetText;
using Utilizr.Info;
using Utilizr.Logging;

using libVPNNative;

using Foundation;
using System.Security.Cryptography;
using Utilizr;
using VPNShared.SoftwareUpdate;
using VPNShared;
using Utilizr.FileSystem;
using Utilizr.Conversion;

namespace Engine.Mac
{
	public class MacUpdateHandler : IUpdateHandler
	{
		public MacUpdateHandler()
		{
		}

        public event EventHandler<UpdateStatusEventArgs> UpdateStatusChanged;

        public IAsyncResult BeginUpdate(VersionItem newVersion, AsyncCallback callback)
        {
            return AsyncHelper.BeginExecute(() => { Update(newVersion); }, callback, true, null);
        }

        public void EndUpdate(IAsyncResult result)
        {
            AsyncHelper.EndExecute(result);
        }
		public void Update(VersionItem newVersion)
        {	
            PerformUpdate(newVersion);
		}

        /// <summary>
        /// The steps run in order and any exception stops the chain, so a failed hash check never
        /// reaches extraction or the restart.
        /// </summary>
        private void PerformUpdate(VersionItem newVersion)
        {
            try
            {
                var tempPath = DownloadUpdateFile(newVersion.url);
                VerifyUpdateFile(tempPath, newVersion.sha256);
				ExtractUpdate(tempPath);
                RestartApplication();
            }
            catch (Exception ex)
            {
				Log.Exception("UPDATES", ex);                
				throw;
            }
        }

        /// <summary>
        /// The helper runs a script that first kills this process by pid and then starts the app
        /// binary with --relaunch. If no binary named after the brand exists under Contents/MacOS,
        /// it falls back to GUI.Mac.
        /// </summary>
        public void RestartApplication()
        {
            var pid = Process.GetCurrentProcess().Id;

            var appPath = Path.GetFullPath(AppInfo.AppDirectory + string.Format("./../MacOS/{0}", Loadable<Config>.Instance.BrandName));
            if (!File.Exists(appPath))
                appPath = Path.GetFullPath(AppInfo.AppDirectory + "./../MacOS/GUI.Mac");
            var commandToRun = "kill {0}; {1} --relaunch".format(pid, ShellQuote(appPath.TrimEnd(new char[] { '/' })));
			Log.Info("Restarting application..");
            VPNApp.HelperClient.RunShellWithScript(commandToRun, new Action<NSError>((e) =>
            {
                if (e != null)
                {
					Log.Error("UPDATES", e.Description);
                }
            }));
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each inner quote into '\'' so the shell keeps
        /// it literal, e.g. a'b becomes 'a'\''b'.
        /// </summary>
        private static string ShellQuote(string value)
        {
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        private void VerifyUpdateFile(string tarFile, string sha256)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(tarFile))
            {
                // BitConverter gives dash-separated uppercase hex, so the dashes are removed and
                // the comparison ignores case, letting a lowercase published hash still match.
                var hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
                // A null or empty expected hash is treated as a mismatch, so an update without a
                // hash is rejected.
                if (string.IsNullOrEmpty(sha256) || !hash.Equals(sha256, StringComparison.OrdinalIgnoreCase))
                    throw new Exception("Update file does not match its published hash");
            }
        }

        private void ExtractUpdate(string tarFile)
        {
			Log.Info("UPDATES", "exctracting update file {0}", tarFile);
            OnUpdateStatusChanged(L._("Extracting updates"), 0);
            var tempExtractLocation = string.Format("/tmp/{0}_updates", Loadable<Config>.Instance.BrandName);
            // Clears any earlier extraction first, so files from an older update cannot be mixed
            // into this one.
            if (Directory.Exists(tempExtractLocation))
                Directory.Delete(tempExtractLocation, true);
            Directory.CreateDirectory(tempExtractLocation);
			Log.Info("UPDATES", "exctracting into {0}", tempExtractLocation);
            var result = Shell.Exec("tar", new[] { "-zxvf", string.Format("\"{0}\"", tarFile), "-C", string.Format("\"{0}\"", tempExtractLocation) });
			Log.Info("UPDATES", result.Output);
			Log.Info("UPDATES", result.ErrorOutput);
            // The archive is fully extracted and checked before the installed app is touched, so a
            // bad archive leaves the current install in place.
            if (result.ExitCode != 0)
                throw new Exception("Update failed to extract");

            OnUpdateStatusChanged(L._("Extracting updates"), 0.3);

			Log.Info("UPDATES", "overwriting old app");
            var appLocation = Path.GetFullPath(AppInfo.AppDirectory + "/../").TrimEnd(new char[] { '/'});
            // This guard allows the recursive delete below only when the target folder is named
            // Contents (in any letter case).
            if (Path.GetFileName(appLocation).ToLower() != "contents")
                throw new Exception("Could not locate app contents folder");
            Directory.Delete(appLocation, true);
            Directory.CreateDirectory(appLocation);

            OnUpdateStatusChanged(L._("Extracting updates"), 0.6);

            // Only the archive's own Contents folder is copied, so the archive is expected to hold
            // it at its top level.
            Utilizr.FileSystem.FileSystem.CopyDirectoryContents(Path.Combine(tempExtractLocation, "Contents"), appLocation);
			Log.Info("UPDATES", "done copying into {0}", appLocation);
            OnUpdateStatusChanged(L._("Extracting updates"), 0.9);
        }

        private string DownloadUpdateFile(string uri)
        {
            Log.Info("UPDATES", "downloading update file {0}", uri);
            using (var client = new WebClient())
            using (var wait = new ManualResetEvent(false))
            {
                Exception exception = null;
                // ProgressPercentage runs from 0 to 100 and is scaled to 0–1, e.g. 45 becomes
                // 0.45.
                client.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs args) =>
                {
                    OnUpdateStatusChanged(L._("Downloading updates.."), args.ProgressPercentage / 100d);                
                };

                // The completion handler stores any error and releases the wait, so the error can
                // be rethrown on the calling thread below.
                client.DownloadFileCompleted += (object sender, AsyncCompletedEventArgs args) =>
                {
                    exception = args.Error;
                    wait.Set();
                };

                var filePath = Path.Combine(AppInfo.UpdatesDirectory, "update.tmp");
                // A leftover update.tmp from an earlier attempt is deleted before downloading to
                // the same path.
                if (File.Exists(filePath))
                    File.Delete(filePath);
                client.DownloadFileAsync(new Uri(uri), filePath);
                // Blocks this thread until DownloadFileCompleted fires, which turns the
                // asynchronous download into a synchronous step.
                wait.WaitOne();

                if (exception != null)
                    throw exception;

                return filePath;
            }
        }

        protected virtual void OnUpdateStatusChanged(string message, double progress)
        {
            if (UpdateStatusChanged != null)
                UpdateStatusChanged(this, new UpdateStatusEventArgs
                {
                    Progress = progress,
                    Status = message
                });
        }
	}
}
