/*
 * Holds the user's preferences with their defaults, persisted through Loadable. StartupCity is not
 * stored but looked up from StartupCityName in the current server list.
 */
using System.Linq;
using Newtonsoft.Json;
using Utilizr;

namespace VPNShared
{
    /// <summary>
    /// The user's settings
    /// </summary>
    public class Settings : Loadable<Settings>
    {
        public ConnectionType Protocol { get; set; } = ConnectionType.Tcp;

        public bool RunAtStartup { get; set; }

        public bool ShowAtStartup { get; set; } = true;

        public bool ConnectAtStartup { get; set; }

        public string StartupCityName { get; set; }

        [JsonIgnore]
        public VPNCity StartupCity
        {
            // GetCitiesByNames skips names with no matching city, so a StartupCityName that
            // matches no current city makes FirstOrDefault return null.
            get { return ServerList.Instance.GetCitiesByNames(new[] { StartupCityName }).FirstOrDefault(); }
        }

        public string ReleaseStream { get; set; } = "live";

        public bool ShowNotifications { get; set; } = true;

        public bool ShowMarketingMessages { get; set; } = true;

        public bool ShowSecurityTips { get; set; } = true;
    }
}
