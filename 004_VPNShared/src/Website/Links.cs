/*
 * Builds a website address from the configured base URL and a page path, appends the stored SSO
 * query when the user is signed in and that query has not expired, and opens the result with the
 * system's open command.
 */
using System;
using System.Diagnostics;
using Utilizr;

namespace VPNShared.Website
{
    /// <summary>
    /// Opens the website's pages, signed in through the SSO query when there is one
    /// </summary>
    public class Links
    {
        readonly AppState _appState;

        public Links(AppState appState)
        {
            _appState = appState;
        }

        internal string GetUrl(VPN_URL page)
        {
            // Trimming the base avoids a double slash when it ends in "/". An unmapped page gives
            // an empty path, so the result is the base followed by "/".
            var url = Loadable<Config>.Instance.WebsiteUrl.TrimEnd('/') + "/" + PagePath(page);
            var secure = Loadable<Secure>.Instance;
            // The query is added only while its expiry lies in the future; an expired or empty
            // query gives the plain page address.
            if (_appState.IsLoggedIn && !string.IsNullOrEmpty(secure.SSOQueryParam)
                && secure.SSOExpiryTimestamp > DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc))
            {
                url += "?" + secure.SSOQueryParam;
            }
            return url;
        }

        static string PagePath(VPN_URL page)
        {
            switch (page)
            {
                case VPN_URL.HELP:
                    return "help";
                case VPN_URL.ACCOUNT:
                    return "account";
                case VPN_URL.UPGRADE:
                    return "pricing";
                case VPN_URL.FORGOT_PASSWORD:
                    return "forgot-password";
                case VPN_URL.SIGNUP:
                    return "signup";
                default:
                    return string.Empty;
            }
        }

        public void LoginToWebsite(VPN_URL page)
        {
            // The quotes keep the URL, query included, as one argument of open, which is started
            // directly without a shell.
            Process.Start(new ProcessStartInfo("open", "\"" + GetUrl(page) + "\"") { UseShellExecute = false });
        }
    }
}
