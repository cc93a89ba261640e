/*
 * Keeps up to three recently used city names, newest first. It saves them after each addition and
 * raises RecentServersUpdated, and RecentCities resolves the names against the current server
 * list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utilizr;

namespace VPNShared
{
    /// <summary>
    /// Recently connected cities, newest first
    /// </summary>
    public class Recents : Loadable<Recents>
    {
        const int MAX_RECENTS = 3;

        public List<string> CityNames { get; set; } = new List<string>();

        public event EventHandler RecentServersUpdated;

        [JsonIgnore]
        public IEnumerable<VPNCity> RecentCities
        {
            get { return ServerList.Instance.GetCitiesByNames(CityNames.ToArray()); }
        }

        public void Add(VPNServer server)
        {
            if (server == null)
                return;
            lock (CityNames)
            {
                // Removing before inserting moves a repeat to the front instead of listing it
                // twice. Adding A to [B, A, C] gives [A, B, C]; then adding D gives [D, A, B, C],
                // which is trimmed to [D, A, B].
                CityNames.Remove(server.City);
                CityNames.Insert(0, server.City);
                if (CityNames.Count > MAX_RECENTS)
                    CityNames.RemoveRange(MAX_RECENTS, CityNames.Count - MAX_RECENTS);
            }
            Save();
            RecentServersUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
