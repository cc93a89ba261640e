/*
 * Runs one update check at a time on a background task. It fetches the version list from the API,
 * takes the entry for the given release stream and, if that entry is newer than the running
 * application, passes it to the IUpdateHandler. The result is reported as NoUpdateRequired,
 * UpdatedSuccessfully or UpdateFailed. Status changes from the handler are raised again with this
 * manager as sender. _running, guarded by the instance lock, marks the check in progress.
 */
using System;
using Utilizr.Async;
using Utilizr.Logging;

namespace VPNShared.SoftwareUpdate
{
    public class UpdateStatusEventArgs : EventArgs
    {
        public string Status { get; set; }

        public double Progress { get; set; }
    }

    /// <summary>
    /// userAction is the flag given to CheckForUpdatesAsync, passed through unchanged.
    /// </summary>
    public delegate void UpdateFailedHandler(object sender, Exception error, bool userAction);

    public delegate void NoUpdateRequiredHandler(object sender, bool userAction);

    /// <summary>
    /// Checks the API for a newer version of the release stream and hands it to the platform's update handler
    /// </summary>
    public class UpdateManager
    {
        readonly AppState _appState;
        readonly IUpdateHandler _handler;
        /// <summary>
        /// Non-null while a check runs; cleared in the finally block of CheckForUpdates.
        /// </summary>
        IAsyncResult _running;

        public event EventHandler<UpdateStatusEventArgs> UpdateStatusChanged;
        public event EventHandler UpdatedSuccessfully;
        public event UpdateFailedHandler UpdateFailed;
        public event NoUpdateRequiredHandler NoUpdateRequired;

        public UpdateManager(AppState appState, IUpdateHandler handler)
        {
            _appState = appState;
            _handler = handler;
            _handler.UpdateStatusChanged += (sender, e) => UpdateStatusChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Starts a check, or returns null while one runs
        /// </summary>
        public IAsyncResult CheckForUpdatesAsync(string releaseStream, bool userAction, AsyncCallback callback)
        {
            lock (this)
            {
                // A call made while a check runs gets null, and its callback is never invoked.
                if (_running != null)
                    return null;
                // The assignment happens inside the lock. The finally block of CheckForUpdates
                // clears _running under the same lock, so even a check that ends at once cannot be
                // cleared before it is recorded.
                return _running = AsyncHelper.BeginExecute(() => CheckForUpdates(releaseStream, userAction), callback, true);
            }
        }

        void CheckForUpdates(string releaseStream, bool userAction)
        {
            try
            {
                var versions = _appState.APIClient.ExecuteRequest(new GetVersionRequest()).Result;
                var item = versions.GetItemByReleaseStream(releaseStream);
                // An equal version counts as up to date: an item "2.3.0" against application
                // version 2.3.0 raises NoUpdateRequired. A version string that Version cannot
                // parse throws and ends in UpdateFailed.
                if (item == null || new Version(item.version) <= _appState.ApplicationVersion)
                {
                    NoUpdateRequired?.Invoke(this, userAction);
                    return;
                }
                _handler.Update(item);
                // Raised only when _handler.Update returned without throwing.
                UpdatedSuccessfully?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Exception("UPDATES", ex);
                UpdateFailed?.Invoke(this, ex, userAction);
            }
            finally
            {
                lock (this)
                    _running = null;
            }
        }
    }
}
