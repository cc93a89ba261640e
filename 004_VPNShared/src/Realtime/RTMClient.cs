/*
 * Keeps one long-lived HTTP GET open to the account's realtime endpoint on a background thread and
 * turns each non-blank line of the response into one of four events, chosen by the line's JSON
 * "type" field. StartConnectionIfValid and StopConnection change _started under the instance lock.
 * Listen checks that flag again, under the same lock, before it publishes its request, so a stop
 * that comes during the token refresh ends the thread before it connects. StopConnection aborts
 * the published request, which makes the blocking read throw. Nothing here reconnects: once the
 * stream ends or fails, StartConnectionIfValid must be called again.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Utilizr;
using Utilizr.Logging;

namespace VPNShared.Realtime
{
    /// <summary>
    /// The realtime channel of the account: one JSON message a line, read from the push channel's stream
    /// </summary>
    public class RTMClient
    {
        readonly AppState _appState;
        /// <summary>
        /// The request of the running Listen, published under the lock so that StopConnection can
        /// abort it; null while no connection is open.
        /// </summary>
        HttpWebRequest _request;
        /// <summary>
        /// True from StartConnectionIfValid until a stop or the end of the listener thread; while
        /// it is set, no second thread is started.
        /// </summary>
        bool _started;

        /// <summary>
        /// Each handler gets the raw JSON line and runs on the listener thread, not on the
        /// caller's.
        /// </summary>
        public event MessageHandler<string> RefreshAccount;
        public event MessageHandler<string> RefreshServerList;
        public event MessageHandler<string> FavouriteAdded;
        public event MessageHandler<string> FavouriteRemoved;

        public RTMClient(AppState appState)
        {
            _appState = appState;
        }

        /// <summary>
        /// Gets a value indicating whether the channel's stream is open
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Opens the channel when signed in and not yet connected
        /// </summary>
        public void StartConnectionIfValid()
        {
            lock (this)
            {
                if (_started || !_appState.IsLoggedIn)
                    return;
                _started = true;
            }
            // The thread is started outside the lock; as a background thread it does not keep the
            // process alive.
            new Thread(Listen) { IsBackground = true, Name = "RTMClient" }.Start();
        }

        public void StopConnection()
        {
            lock (this)
            {
                _started = IsConnected = false;
                // Aborting makes GetResponse or ReadLine in Listen throw; _started is already
                // false, so Listen's catch does not log that exception.
                _request?.Abort();
                _request = null;
            }
        }

        void Listen()
        {
            HttpWebRequest request = null;
            try
            {
                var secure = Loadable<Secure>.Instance;
                // The token is renewed when it expires within a minute: an expiry 30 seconds from
                // now is below now plus 60 seconds, so a new token is requested before the request
                // is built.
                if (secure.PushTokenExpiryTimestamp < DateTime.UtcNow.AddMinutes(1).ToUnixTimestamp(DateTimeKind.Utc))
                    _appState.APIClient.ExecuteRequest(new GetPushTokenRequest());

                request = RequestFactory.CreateStandardGetRequest(
                    string.Format("{0}/v1/realtime/{1}", _appState.APIClient.ServiceUrl, Uri.EscapeDataString(secure.PushChannel)));
                request.Headers["X-Push-Token"] = secure.PushToken().ToUnsecureString();
                // Both timeouts are infinite because the response stays open while waiting for
                // pushes, and a finite timeout would end the stream between messages.
                request.Timeout = Timeout.Infinite;
                request.ReadWriteTimeout = Timeout.Infinite;
                lock (this)
                {
                    // A StopConnection that ran during the token refresh has cleared _started, so
                    // this thread returns without connecting.
                    if (!_started)
                        return;
                    _request = request;
                }
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // IsConnected becomes true only after the response has arrived, not when the
                    // thread starts.
                    IsConnected = true;
                    string line;
                    // ReadLine gives null when the server closes the stream, which ends the loop
                    // and, through finally, the connection state.
                    while ((line = reader.ReadLine()) != null)
                        Dispatch(line);
                }
            }
            catch (Exception ex)
            {
                // After a stop, the exception comes from the abort and is not logged.
                if (_started)
                    Log.Exception("RTM", ex);
            }
            finally
            {
                lock (this)
                {
                    // Only the thread whose request is still published resets the state, so an old
                    // thread ending after a quick stop and restart leaves the newer connection
                    // alone.
                    if (_request == request)
                    {
                        _started = IsConnected = false;
                        _request = null;
                    }
                }
            }
        }

        void Dispatch(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return;
            Log.Info("RTM", "message {0}", line);
            // A line that is not a JSON object throws here, which ends the read loop and the
            // connection through Listen's catch. A missing or unknown type matches no case and the
            // line is dropped.
            switch ((string)JObject.Parse(line)["type"])
            {
                case "refreshAccount":
                    RefreshAccount?.Invoke(line);
                    break;
                case "refreshServerList":
                    RefreshServerList?.Invoke(line);
                    break;
                case "favouriteAdded":
                    FavouriteAdded?.Invoke(line);
                    break;
                case "favouriteRemoved":
                    FavouriteRemoved?.Invoke(line);
                    break;
            }
        }
    }
}
