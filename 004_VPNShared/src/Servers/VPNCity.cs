/*
 * Groups the servers of one city. The constructor copies the servers and takes the city's name,
 * country and position from the first one. The plan-dependent members filter servers by the loaded
 * Account's PlanCode each time they are read, so a plan change shows without rebuilding the city.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilizr;

namespace VPNShared
{
    public delegate void FavouriteCityDelegate(object sender, VPNCity city);

    /// <summary>
    /// The servers of one city
    /// </summary>
    public class VPNCity
    {
        static readonly Random Random = new Random();
        readonly List<VPNServer> _servers;

        public VPNCity(IEnumerable<VPNServer> servers)
        {
            _servers = servers.ToList();
            // The first server supplies the shared fields, so an empty sequence throws here;
            // ServerList builds cities only from GroupBy groups, which are never empty.
            var first = _servers[0];
            City = first.City;
            CountryCode = first.CountryCode;
            CountryName = first.CountryName;
            Latitude = first.Latitude;
            Longditude = first.Longditude;
        }

        public string City { get; private set; }

        public string CountryCode { get; private set; }

        public string CountryName { get; private set; }

        public double Latitude { get; private set; }

        public double Longditude { get; private set; }

        public List<VPNServer> GetServers()
        {
            // Returns the internal list itself, not a copy, so a caller that changes it changes
            // this city.
            return _servers;
        }

        IEnumerable<VPNServer> UsableServers
        {
            // Lazily evaluated: each enumeration reads Account.Instance again and filters all
            // servers anew.
            get { return _servers.Where(i => i.CanUseWithPlan(Loadable<Account>.Instance.PlanCode)); }
        }

        /// <summary>
        /// Gets a value indicating whether one of the servers allows the account's plan
        /// </summary>
        public bool CanUseWithPlan
        {
            get { return UsableServers.Any(); }
        }

        public bool ContainsUsableSuperServer
        {
            get { return UsableServers.Any(i => i.Super); }
        }

        public bool IsFavourite
        {
            get { return Loadable<Favourites>.Instance.CityIsFavourite(this); }
        }

        public VPNServer GetRandomUsableServer()
        {
            var usable = UsableServers.ToList();
            // The one Random is shared by all cities and is not thread-safe, so calls are
            // serialized by locking it. When no server is usable, null is returned instead of
            // indexing an empty list.
            lock (Random)
                return usable.Count == 0 ? null : usable[Random.Next(usable.Count)];
        }
    }
}
