/*
 * Stores the quick-connect city names through Loadable. On each read, the names resolve to cities
 * of the current server list, and names with no matching city are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Utilizr;

namespace VPNShared.Servers
{
    /// <summary>
    /// The quick-connect cities that the API suggests
    /// </summary>
    public class QuickConnects : Loadable<QuickConnects>
    {
        public List<string> CityNames { get; set; } = new List<string>();

        public event EventHandler QuickConnectsUpdated;

        [JsonIgnore]
        public IEnumerable<VPNCity> QuickConnectCities
        {
            get { return ServerList.Instance.GetCitiesByNames(CityNames.ToArray()); }
        }

        public void Update(string[] cityNames)
        {
            // Distinct removes repeats but keeps first-seen order, so {"A","B","A"} is saved as
            // {"A","B"}. A null array throws here, before anything is saved or announced.
            CityNames = cityNames.Distinct().ToList();
            Save();
            QuickConnectsUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
