/*
 * Exercises Profile.Applies for each query kind (IP address, gateway, DNS suffix and SSID) on
 * hand-built PSConnection lists. It also checks the order in which the configuration's profile
 * check picks the active profile. The constructor resets the shared environment with a Wi-Fi state
 * in which OfficeNet is connected and GuestNet is not, which is what the SSID queries compare
 * against. The profile check is private, so Check reaches it through reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using Melreren.AlvaDex;
using Xunit;
using static AlvaDex.Tests.TestEnvironment;

namespace AlvaDex.Tests
{
    public class QueryTests
    {
        public QueryTests()
        {
            Reset("Intel Wireless\tOfficeNet\tOfficeNet\t1", "Intel Wireless\tGuestNet\tGuestNet\t0");
        }

        /// <summary>
        /// Wraps the query in a corporate, non-default profile with ordinal 1, so the query alone
        /// decides the result.
        /// </summary>
        static bool Applies(QueryInfo query, params PSConnection[] connections)
        {
            return new Profile(ProfileInfo("P", 1, false, false, query)).Applies(new List<PSConnection>(connections));
        }

        [Fact]
        public void IpAddressQueryMatchesAnAddressOfAConnection()
        {
            // Entries are separated by semicolons, and one matching address among all the
            // connections is enough: the second connection makes the first assert true.
            var query = Query("QUERY.IpAddress", "10.1.*.*; 192.168.5.0/24");
            Assert.True(Applies(query, Connection(ip: "172.16.0.1"), Connection(ip: "192.168.5.77")));
            Assert.False(Applies(query, Connection(ip: "192.168.6.77")));
            // A range that fails to parse (300 is out of range) makes the query fail instead of
            // matching.
            Assert.False(Applies(Query("QUERY.IpAddress", "10.1.1.300"), Connection(ip: "10.1.1.1")));
        }

        [Fact]
        public void GatewayQueryMatchesAGatewayOfAConnection()
        {
            var query = Query("QUERY.GatewayAddress", "fe80::1/64");
            Assert.True(Applies(query, Connection(gateway: "fe80::abcd")));
            // Only gateway addresses count here; a unicast address inside the range does not make
            // the query match.
            Assert.False(Applies(query, Connection(gateway: "10.0.0.1", ip: "fe80::abcd")));
        }

        [Fact]
        public void DnsSuffixQueryMatchesTheSuffixOfAConnection()
        {
            var query = Query("QUERY.DnsSuffix", "corp.example.com");
            // The suffix comparison ignores case but needs the whole suffix, so example.com alone
            // does not match corp.example.com.
            Assert.True(Applies(query, Connection(dnsSuffix: "home"), Connection(dnsSuffix: "Corp.Example.com")));
            Assert.False(Applies(query, Connection(dnsSuffix: "example.com")));
        }

        [Fact]
        public void SsidQueryMatchesTheConnectedWifiNetwork()
        {
            Assert.True(Applies(Query("QUERY.Ssid", "OfficeNet")));
            Assert.False(Applies(Query("QUERY.Ssid", "GuestNet")));
        }

        [Fact]
        public void AllQueriesMustMatchAndOnlyTheDefaultAppliesWithoutQueries()
        {
            var info = ProfileInfo("Both", 1, false, false, Query("QUERY.DnsSuffix", "corp"), Query("QUERY.IpAddress", "10.*"));
            var conn = new List<PSConnection> { Connection(ip: "10.0.0.1", dnsSuffix: "corp") };
            Assert.True(new Profile(info).Applies(conn));
            // Changing the second query and building a new Profile shows that every query has to
            // match. A non-default profile with no queries does not apply, while a default profile
            // applies even though its query fails.
            info.Queries[1].QueryValue = "11.*";
            Assert.False(new Profile(info).Applies(conn));
            Assert.False(new Profile(ProfileInfo("Empty", 1)).Applies(conn));
            Assert.True(new Profile(ProfileInfo("Default", 1, false, true, Query("QUERY.DnsSuffix", "nowhere"))).Applies(conn));
        }

        [Fact]
        public void ProfileCheckTakesCorporateBeforeUserByOrdinalAndDefaultsLast()
        {
            var config = Configuration.OnlyConfiguration;
            config.UserSid = "S-1-5-21-1";
            config.UserName = "tester";
            var corp2 = new Profile(ProfileInfo("Corp2", 2, false, false, Query("QUERY.DnsSuffix", "corp")));
            var corp1 = new Profile(ProfileInfo("Corp1", 1, false, false, Query("QUERY.IpAddress", "10.*")));
            var corpDefault = new Profile(ProfileInfo("Unknown", 0, false, true));
            var user = new Profile(ProfileInfo("User", 0, true, false, Query("QUERY.DnsSuffix", "home")));
            // The profiles are added out of order, so the test shows the check ranking them
            // itself: corporate profiles by ordinal, then the user profile, and the corporate
            // default last.
            config.CorporateProfiles.AddRange(new[] { corpDefault, corp2, corp1 });
            config.UserProfiles.Add(user);

            // 10.x matches Corp1 and the corp suffix matches Corp2, and Corp1 wins on its lower
            // ordinal. With 11.x only Corp2 matches. With the home suffix only the user profile
            // matches. With neither, the default is chosen.
            Check(Connection(ip: "10.0.0.1", dnsSuffix: "corp"));
            Assert.Same(corp1, config.ActiveProfile);
            Check(Connection(ip: "11.0.0.1", dnsSuffix: "corp"));
            Assert.Same(corp2, config.ActiveProfile);
            Check(Connection(ip: "11.0.0.1", dnsSuffix: "home"));
            Assert.Same(user, config.ActiveProfile);
            Check(Connection(ip: "11.0.0.1", dnsSuffix: "elsewhere"));
            Assert.Same(corpDefault, config.ActiveProfile);
        }

        /// <summary>
        /// The profile check on the connections given, as Configuration.ProfileCheck runs it on the
        /// live ones.
        /// </summary>
        static void Check(params PSConnection[] connections)
        {
            typeof(Configuration).GetMethod("CheckNetworkProfile", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new List<PSConnection>(connections), false });
        }
    }
}
