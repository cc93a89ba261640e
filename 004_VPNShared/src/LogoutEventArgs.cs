/*
 * Records why a session ended. UserAction sets Reason to User with no Message, and APIError sets
 * it to Server with the API's message; the private setters keep callers outside the class from
 * changing either.
 */
using System;

namespace VPNShared
{
    public enum LogoutReason
    {
        User,
        Server
    }

    /// <summary>
    /// Why the session ended
    /// </summary>
    public class LogoutEventArgs : EventArgs
    {
        public LogoutReason Reason { get; private set; }

        public string Message { get; private set; }

        public static LogoutEventArgs UserAction()
        {
            return new LogoutEventArgs { Reason = LogoutReason.User };
        }

        public static LogoutEventArgs APIError(string message)
        {
            return new LogoutEventArgs { Reason = LogoutReason.Server, Message = message };
        }
    }
}
