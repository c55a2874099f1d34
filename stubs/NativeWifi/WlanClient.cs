// STAND-IN for the managed Wi-Fi API (NativeWifi, over wlanapi.dll). Wi-Fi is a device and is
// not rebuilt: this keeps only the members AlvaDex calls, over a plain text file named by the
// environment variable ALVADEX_WLAN_STATE. One network a line, fields separated by tabs:
//   interface description <TAB> SSID <TAB> profile name <TAB> connected (0/1)
// No file (or no variable) means no Wi-Fi interface. Connect and Disconnect rewrite the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NativeWifi
{
    public static class Wlan
    {
        [Flags]
        public enum WlanAvailableNetworkFlags
        {
            Connected = 1,
            HasProfile = 2
        }

        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 1,
            IncludeAllManualHiddenProfiles = 2
        }

        public enum WlanConnectionMode
        {
            Profile,
            TemporaryProfile,
            DiscoverySecure,
            DiscoveryUnsecure,
            Auto
        }

        public enum Dot11BssType
        {
            Infrastructure = 1,
            Independent = 2,
            Any = 3
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public WlanAvailableNetworkFlags flags;
        }
    }

    public class WlanClient
    {
        static readonly object fileLock = new object();

        static string StatePath
        {
            get { return Environment.GetEnvironmentVariable("ALVADEX_WLAN_STATE"); }
        }

        static List<string[]> ReadLines()
        {
            var lines = new List<string[]>();
            string path = StatePath;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] fields = line.Split('\t');
                    if (fields.Length >= 4)
                        lines.Add(fields);
                }
            }
            return lines;
        }

        static void WriteLines(List<string[]> lines)
        {
            File.WriteAllLines(StatePath, lines.Select(f => string.Join("\t", f)));
        }

        public WlanInterface[] Interfaces
        {
            get
            {
                lock (fileLock)
                {
                    return ReadLines().Select(f => f[0]).Distinct().Select(d => new WlanInterface(d)).ToArray();
                }
            }
        }

        public class WlanInterface
        {
            internal WlanInterface(string description)
            {
                InterfaceDescription = description;
            }

            public string InterfaceDescription { get; private set; }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                lock (fileLock)
                {
                    return ReadLines().Where(f => f[0] == InterfaceDescription).Select(f =>
                    {
                        byte[] ssid = Encoding.ASCII.GetBytes(f[1]);
                        return new Wlan.WlanAvailableNetwork
                        {
                            profileName = f[2],
                            dot11Ssid = new Wlan.Dot11Ssid { SSIDLength = (uint)ssid.Length, SSID = ssid },
                            flags = Wlan.WlanAvailableNetworkFlags.HasProfile |
                                (f[3] == "1" ? Wlan.WlanAvailableNetworkFlags.Connected : 0)
                        };
                    }).ToArray();
                }
            }

            /// <summary>
            /// Connects this interface to the network of the given profile name, and leaves its
            /// other networks. An unknown profile throws, as the real call fails.
            /// </summary>
            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile)
            {
                SetConnected(f => f[2] == profile, profile);
            }

            public void Disconnect()
            {
                SetConnected(f => false, null);
            }

            void SetConnected(Func<string[], bool> connected, string profile)
            {
                lock (fileLock)
                {
                    var lines = ReadLines();
                    var mine = lines.Where(f => f[0] == InterfaceDescription).ToList();
                    if (profile != null && !mine.Any(connected))
                        throw new InvalidOperationException(string.Format("No profile {0} on {1}.", profile, InterfaceDescription));
                    foreach (var f in mine)
                        f[3] = connected(f) ? "1" : "0";
                    WriteLines(lines);
                }
            }
        }
    }
}
