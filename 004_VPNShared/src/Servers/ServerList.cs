using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Utilizr;

namespace VPNShared
{
    /// <summary>
    /// The server list, grouped into cities that stay the same instances until the next update
    /// </summary>
    public class ServerList : Loadable<ServerList>
    {
        List<VPNCity> _cities;

        public List<VPNServer> Servers { get; set; } = new List<VPNServer>();

        public event EventHandler ServerListUpdated;

        [JsonIgnore]
        public IEnumerable<VPNCity> Cities
        {
            get
            {
                // Built once from Servers and cached, so callers get the same VPNCity instances
                // until Update clears the cache. Cities keep the order in which each city first
                // appears.
                lock (this)
                    return _cities ?? (_cities = Servers.GroupBy(i => i.City).Select(i => new VPNCity(i)).ToList());
            }
        }

        public void Update(VPNServer[] servers)
        {
            lock (this)
            {
                Servers = servers.ToList();
                // Clearing the cache makes the next read of Cities regroup the new servers.
                _cities = null;
            }
            Save();
            ServerListUpdated?.Invoke(this, EventArgs.Empty);
        }

        public VPNServer FindServerByHostname(string hostname)
        {
            // Host names match regardless of case here, whereas VPNServer.Equals compares them
            // exactly.
            return Servers.FirstOrDefault(i => string.Equals(i.ServerName, hostname, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the cities of these names, in the order of the names
        /// </summary>
        public IEnumerable<VPNCity> GetCitiesByNames(IEnumerable<string> names)
        {
            var cities = Cities.ToList();
            // Unknown names are skipped, and a repeated name yields its city twice.
            return names.Select(name => cities.FirstOrDefault(i => i.City == name)).Where(i => i != null).ToList();
        }

        /// <summary>
        /// Gets the cities whose city or country name holds the term, regardless of case
        /// </summary>
        public IEnumerable<VPNCity> SearchCities(string term)
        {
            return Cities.Where(i => Contains(i.City, term) || Contains(i.CountryName, term)).ToList();
        }

        static bool Contains(string value, string term)
        {
            // A null city or country name never matches. An empty term matches every non-null
            // name, and a null term throws ArgumentNullException.
            return value != null && value.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public VPNCity GetCityForServer(VPNServer server)
        {
            // Uses VPNServer.Equals, so a server object from another list with the same host name
            // still finds its city.
            return server == null ? null : Cities.FirstOrDefault(i => i.GetServers().Contains(server));
        }
    }
}
