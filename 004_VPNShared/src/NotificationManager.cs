/*
 * Turns connection changes and ad-hoc messages into ShowTrayNotification events. The constructor
 * subscribes to the controller's Connected and Disconnected events, and both go through
 * ShowConnectionNotification, while direct ShowAdHocNotification calls skip its settings check.
 * Every notification takes its title from Config's brand name.
 */
using System;
using GetText;
using Utilizr;

namespace VPNShared
{
    public enum IconHint
    {
        Info,
        ApiError
    }

    public class TrayNotificationEventArgs : EventArgs
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public Action ClickAction { get; set; }
    }

    /// <summary>
    /// Tray notifications: connection changes while Settings.ShowNotifications is on, and ad-hoc messages
    /// </summary>
    public class NotificationManager
    {
        public event EventHandler<TrayNotificationEventArgs> ShowTrayNotification;

        public NotificationManager(AppState appState)
        {
            appState.VPNController.Connected += (sender, server, error) =>
                ShowConnectionNotification(L._("Connected to {0}", server?.City));
            appState.VPNController.Disconnected += (sender, server, error) =>
                ShowConnectionNotification(L._("Disconnected"));
        }

        void ShowConnectionNotification(string text)
        {
            // The setting is read on every event, so turning ShowNotifications off takes effect at
            // the next connection change without unsubscribing.
            if (Loadable<Settings>.Instance.ShowNotifications)
                ShowAdHocNotification(text, IconHint.Info);
        }

        public void ShowAdHocNotification(string text, IconHint hint)
        {
            // With no subscribers, ?.Invoke drops the notification silently.
            ShowTrayNotification?.Invoke(this, new TrayNotificationEventArgs { Title = Loadable<Config>.Instance.BrandName, Text = text });
        }
    }
}
