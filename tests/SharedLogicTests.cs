/*
 * Tests the shared models on a fixed four-server list, with no app windows involved. xUnit builds
 * a new instance for every test, so the constructor runs before each one. It sets the account back
 * to the trial plan and reloads the server list, because both are singletons that earlier tests
 * may have changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilizr;
using Utilizr.Info;
using VPNShared;
using VPNShared.Api;
using VPNShared.Utils;
using Xunit;

namespace Tests
{
    public class SharedLogicTests
    {
        public SharedLogicTests()
        {
            TestEnv.Init();
            // Reset here because the plan test switches the shared account to premium.
            Loadable<Account>.Instance.PlanCode = Account.TRIAL_PLAN_CODE;
            // Update builds new city objects, so each test starts from fresh VPNCity instances.
            ServerList.Instance.Update(Servers());
        }

        public static VPNServer Server(string host, string city, string cc, string country, bool super, params string[] plans)
        {
            return new VPNServer { ServerName = host, City = city, CountryCode = cc, CountryName = country, Super = super, Plans = plans.ToList() };
        }

        /// <summary>
        /// Four servers in three cities. London has a trial server and a premium-only super server,
        /// Paris has one super server open to trial, and New York is premium only.
        /// </summary>
        public static VPNServer[] Servers()
        {
            return new[]
            {
                Server("london.vpn.test", "London", "GB", "United Kingdom", false, "trial", "premium"),
                Server("london2.vpn.test", "London", "GB", "United Kingdom", true, "premium"),
                Server("paris.vpn.test", "Paris", "FR", "France", true, "trial", "premium"),
                Server("newyork.vpn.test", "New York", "US", "United States", false, "premium"),
            };
        }

        VPNCity City(string name)
        {
            return ServerList.Instance.Cities.Single(i => i.City == name);
        }

        [Fact]
        public void Secure_KeepsSecretsEncryptedAndGivesThemBack()
        {
            var secure = new Secure();
            Assert.Equal(string.Empty, secure.Token().ToUnsecureString());

            secure.Token("token-123456");
            secure.Pwd("password-987654");
            var path = System.IO.Path.Combine(AppInfo.DataDirectory, "secure-test.json");
            // The check below reads from the same object, not from a reload. It shows that saving
            // leaves the in-memory values readable while the file holds neither secret in plain
            // text.
            secure.Save(path);

            var file = File.ReadAllText(path);
            Assert.DoesNotContain("token-123456", file);
            Assert.DoesNotContain("password-987654", file);
            Assert.Equal("token-123456", secure.Token().ToUnsecureString());
            Assert.Equal("password-987654", secure.Pwd().ToUnsecureString());
        }

        [Fact]
        public void ServerList_GroupsCitiesAndFindsThem()
        {
            var updated = 0;
            // Attached after the constructor's Update, so it counts only the Update at the end of
            // this test.
            ServerList.Instance.ServerListUpdated += (s, e) => updated++;
            var london = City("London");

            // Four servers give three cities because both London hosts fall under one city.
            Assert.Equal(3, ServerList.Instance.Cities.Count());
            Assert.Same(london, City("London"));
            Assert.Equal(2, london.GetServers().Count);
            // "UNITED" matches both "United Kingdom" and "United States" in any case, returning
            // London and then New York. "par" matches Paris by city name.
            Assert.Equal(new[] { "London", "New York" }, ServerList.Instance.SearchCities("UNITED").Select(i => i.City));
            Assert.Equal(new[] { "Paris" }, ServerList.Instance.SearchCities("par").Select(i => i.City));
            Assert.Equal("London", ServerList.Instance.FindServerByHostname("LONDON2.vpn.test").City);
            // A new server object with no country name and a different Super flag still maps to
            // the stored London instance, so the lookup doesn't need the same server object.
            Assert.Same(london, ServerList.Instance.GetCityForServer(Server("london2.vpn.test", "London", "GB", "", false)));
            // Unknown names are dropped and the result keeps the order of the input names.
            Assert.Equal(new[] { "Paris", "London" }, ServerList.Instance.GetCitiesByNames(new[] { "Paris", "Nowhere", "London" }).Select(i => i.City));

            ServerList.Instance.Update(Servers());
            Assert.Equal(1, updated);
            Assert.NotSame(london, City("London"));
        }

        [Fact]
        public void City_CanBeUsedWhenOneOfItsServersAllowsThePlan()
        {
            // On trial, London qualifies through london.vpn.test. That is its only trial server,
            // which is why the "random" pick below is fixed. New York has no trial server, so it
            // gets null.
            Assert.True(City("London").CanUseWithPlan);
            Assert.False(City("New York").CanUseWithPlan);
            Assert.Null(City("New York").GetRandomUsableServer());
            Assert.Equal("london.vpn.test", City("London").GetRandomUsableServer().ServerName);
            // London's super server is premium only, but Paris's super server allows trial.
            Assert.False(City("London").ContainsUsableSuperServer);
            Assert.True(City("Paris").ContainsUsableSuperServer);

            Loadable<Account>.Instance.PlanCode = "premium";
            Assert.True(City("New York").CanUseWithPlan);
            Assert.True(City("London").ContainsUsableSuperServer);
        }

        [Fact]
        public void Favourites_AddRemoveAndUpdateRaiseTheirEvents()
        {
            var favourites = Loadable<Favourites>.Instance;
            // Clears favourites left over in the shared instance before the handlers are attached.
            favourites.Update(new string[0]);
            var events = new List<string>();
            favourites.CityAdded += (s, c) => events.Add("+" + c.City);
            favourites.CityRemoved += (s, c) => events.Add("-" + c.City);
            favourites.Updated += (s, e) => events.Add("updated");

            favourites.Add(City("Paris"));
            // A repeated Add still raises CityAdded, as the two "+Paris" entries below show, but
            // the list keeps Paris only once.
            favourites.Add(City("Paris"));
            Assert.True(City("Paris").IsFavourite);
            Assert.Equal(new[] { "Paris" }, favourites.FavouriteCities.Select(i => i.City));

            favourites.Remove(City("Paris"));
            Assert.False(City("Paris").IsFavourite);

            // Update removes the repeated London and raises only Updated, with no per-city events.
            favourites.Update(new[] { "London", "London", "Paris" });
            Assert.Equal(new[] { "London", "Paris" }, favourites.FavouriteCities.Select(i => i.City));
            Assert.Equal(new[] { "+Paris", "+Paris", "-Paris", "updated" }, events);
        }

        [Fact]
        public void Recents_KeepTheLatestCitiesFirstWithoutRepeats()
        {
            var recents = Loadable<Recents>.Instance;
            var updated = 0;
            recents.RecentServersUpdated += (s, e) => updated++;
            // The order is London, Paris, New York, then london2. The last one belongs to London,
            // so London moves to the front instead of appearing twice, giving London, New York,
            // Paris. Each Add raises the event, including the repeat, so it fires four times.
            foreach (var host in new[] { "london.vpn.test", "paris.vpn.test", "newyork.vpn.test", "london2.vpn.test" })
                recents.Add(ServerList.Instance.FindServerByHostname(host));

            Assert.Equal(new[] { "London", "New York", "Paris" }, recents.RecentCities.Select(i => i.City));
            Assert.Equal(4, updated);
        }

        /// <summary>
        /// An empty name fails. Passwords pass at six characters and fail at five.
        /// </summary>
        [Theory]
        [InlineData("Name", "", false)]
        [InlineData("Password", "12345", false)]
        [InlineData("Password", "123456", true)]
        public void Validate_AcceptsOnlyWellFormedValues(string rule, string value, bool valid)
        {
            var result = rule == "Name" ? Validate.Name(value) : Validate.Password(value);
            Assert.Equal(valid, result.IsValid);
        }

        [Fact]
        public void MapUtil_PlacesLatitudeAndLongitudeOnTheMap()
        {
            var map = new MapUtil { MapWidth = 360, MapHeight = 180 };
            // On a 360 by 180 map the expected point fits x = longitude + 180 = 179.9 and y = 90 −
            // latitude = 38.5.
            Assert.Equal((179.9, 38.5), map.ConvertLatLongToXY(51.5, -0.1));
        }
    }
}
