/*
 * Builds the isolated environment every test runs in, starting with a temporary root folder per
 * run. Environment variables point Mono's registry emulation, the event log and a Wi-Fi state file
 * into that folder. Reset wipes the policy subtree, rewrites the Wi-Fi file and replaces the
 * Configuration singleton, so test classes call it from their constructors. Other helpers create
 * users, profiles, queries and fake connections. Parallel test execution is turned off because the
 * singleton, registry, files and service port are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Melreren.AlvaDex;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlvaDex.Tests
{
    /// <summary>
    /// Gives the test run its own emulated registry, event log folder and Wi-Fi state file, and
    /// a fresh Configuration singleton per call of Reset.
    /// </summary>
    internal static class TestEnvironment
    {
        /// <summary>
        /// A random GUID suffix gives each run its own folder, so files left by earlier runs are
        /// not read.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "alvadex-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string WlanState = Path.Combine(Root, "wlan.txt");
        public static readonly string EventLogDir = Path.Combine(Root, "eventlog");

        static TestEnvironment()
        {
            Directory.CreateDirectory(Root);
            // These are set when the class is first used, ahead of its own registry calls below.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogDir);
            Environment.SetEnvironmentVariable("ALVADEX_WLAN_STATE", WlanState);
            // Software\Policies has to exist, because Reset opens it and deletes the subtree
            // beneath it.
            Registry.LocalMachine.CreateSubKey(@"Software\Policies").Close();
        }

        /// <summary>
        /// Empties the registry of AlvaDex data and the Wi-Fi file, and makes a new Configuration.
        /// </summary>
        public static void Reset(params string[] wlanLines)
        {
            using (var policies = Registry.LocalMachine.OpenSubKey(@"Software\Policies", true))
                policies.DeleteSubKeyTree("Melreren", false);
            // Lines are tab-separated, with the adapter name first and a final 1 or 0 that the
            // tests use to mark the connected network.
            File.WriteAllLines(WlanState, wlanLines);
            // A new singleton drops state from the previous test, such as the user and the profile
            // lists.
            Configuration.CreateOnlyConfiguration();
        }

        /// <summary>
        /// A user hive under HKEY_USERS with its Software key, as Windows has it for a logged-on user.
        /// </summary>
        public static UserInfo NewUser(string name = "tester")
        {
            // The hash of a new GUID, with its sign removed, gives each call a SID-like name and
            // so, in practice, its own hive.
            string sid = "S-1-5-21-" + Guid.NewGuid().GetHashCode().ToString().TrimStart('-');
            Registry.Users.CreateSubKey(sid + @"\Software").Close();
            // Both paths lie under the test root; the folders themselves are not created here.
            return new UserInfo(name, sid, Path.Combine(Root, name, "AppData"), Path.Combine(Root, name));
        }

        public static string[] LogEntries()
        {
            // Returns the text of each .log file under the event log folder, or an empty array if
            // nothing has been logged yet.
            return Directory.Exists(EventLogDir)
                ? Directory.GetFiles(EventLogDir, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray()
                : new string[0];
        }

        public static PSConnection Connection(string ip = null, string gateway = null, string dnsSuffix = null)
        {
            // Every fake connection is up. Omitted arguments become an empty suffix and empty
            // address lists, not null.
            return new PSConnection
            {
                OperationalStatus = OperationalStatus.Up,
                DnsSuffix = dnsSuffix ?? "",
                UnicastAddresses = new Unicasts(ip == null ? new IPAddress[0] : new[] { IPAddress.Parse(ip) }),
                GatewayAddresses = new Gateways(gateway == null ? new IPAddress[0] : new[] { IPAddress.Parse(gateway) }),
            };
        }

        public static ProfileInfo ProfileInfo(string name, int ordinal, bool user = false, bool isDefault = false, params QueryInfo[] queries)
        {
            var info = new ProfileInfo { ProfileName = name, Ordinal = ordinal, IsUserProfile = user, IsDefaultProfile = isDefault };
            info.Queries.AddRange(queries);
            return info;
        }

        public static QueryInfo Query(string name, string value)
        {
            return new QueryInfo { QueryName = name, QueryValue = value };
        }

        class Unicasts : UnicastIPAddressInformationCollection
        {
            readonly List<UnicastIPAddressInformation> items;
            /// <summary>
            /// Overrides enumeration and Count, so a foreach over a connection's addresses sees
            /// exactly the given list.
            /// </summary>
            public Unicasts(IEnumerable<IPAddress> addresses) { items = addresses.Select(a => (UnicastIPAddressInformation)new Unicast(a)).ToList(); }
            public override IEnumerator<UnicastIPAddressInformation> GetEnumerator() { return items.GetEnumerator(); }
            public override int Count { get { return items.Count; } }
        }

        class Unicast : UnicastIPAddressInformation
        {
            readonly IPAddress address;
            public Unicast(IPAddress a) { address = a; }
            public override IPAddress Address { get { return address; } }
            /// <summary>
            /// These are fixed values for members the abstract base requires; only Address carries
            /// test data.
            /// </summary>
            public override bool IsDnsEligible { get { return true; } }
            public override bool IsTransient { get { return false; } }
            public override long AddressPreferredLifetime { get { return 0; } }
            public override long AddressValidLifetime { get { return 0; } }
            public override long DhcpLeaseLifetime { get { return 0; } }
            public override DuplicateAddressDetectionState DuplicateAddressDetectionState { get { return DuplicateAddressDetectionState.Preferred; } }
            public override PrefixOrigin PrefixOrigin { get { return PrefixOrigin.Manual; } }
            public override SuffixOrigin SuffixOrigin { get { return SuffixOrigin.Manual; } }
            public override IPAddress IPv4Mask { get { return IPAddress.Any; } }
        }

        class Gateways : GatewayIPAddressInformationCollection
        {
            readonly List<GatewayIPAddressInformation> items;
            public Gateways(IEnumerable<IPAddress> addresses) { items = addresses.Select(a => (GatewayIPAddressInformation)new Gateway(a)).ToList(); }
            public override IEnumerator<GatewayIPAddressInformation> GetEnumerator() { return items.GetEnumerator(); }
            public override int Count { get { return items.Count; } }
        }

        class Gateway : GatewayIPAddressInformation
        {
            readonly IPAddress address;
            public Gateway(IPAddress a) { address = a; }
            public override IPAddress Address { get { return address; } }
        }
    }
}
