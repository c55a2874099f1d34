/*
 * Turns Wi-Fi on or off in response to the wired LAN state: SwitchWiFi disconnects when told the
 * LAN is up and connects when it is down, acting on the option and SSIDs held in
 * Configuration.OnlyConfiguration. IsLanUp decides whether a wired link counts, requiring an
 * Ethernet connection that is up, has a non-blank DNS suffix and is not excluded by adapter
 * description; SwitchWiFi uses it afterwards to record the LAN status. Switch operations are
 * serialised through the static runningEventId, which SwitchWiFi claims before starting and
 * releases in its finally block. All Wi-Fi access goes through GetWifiInterfaces, which stops
 * querying the WLAN client for the rest of the process once it returns no interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using NativeWifi;

namespace Melreren.AlvaDex
{
    public static class WiFiSwitcher
    {
        /// <summary>
        /// Set once the WLAN client reports no interfaces and never cleared here, so later calls
        /// get an empty list without asking again.
        /// </summary>
        static bool WifiBroken = false;
        /// <summary>
        /// -1 means no switch is running; otherwise it holds the event ID of the switch in
        /// progress.
        /// </summary>
        static int runningEventId = -1;

        public enum Switching
        {
            Connect,
            Disconnect
        }

        /// <summary>
        /// Returns the description of each Wi-Fi interface, or an empty list once Wi-Fi has been
        /// marked unavailable.
        /// </summary>
        public static IList<string> GetWlanInterfaceNames()
        {
            IList<string> result = new List<string>();
            foreach (WlanClient.WlanInterface wlanInterface in GetWifiInterfaces())
            {
                result.Add(wlanInterface.InterfaceDescription);
            }
            return result;
        }

        /// <summary>
        /// Waits until no operation runs, then marks this one as running, in one atomic step.
        /// </summary>
        static void WaitForExistingOperationToFinish(int eventId)
        {
            while (System.Threading.Interlocked.CompareExchange(ref runningEventId, eventId, -1) != -1)
            {
                // Polls every 100 ms with no time limit, so a waiting caller blocks until the
                // running switch puts -1 back.
                System.Threading.Thread.Sleep(100);
            }
        }


        /// <summary>
        /// An up LAN means disconnect and a down LAN means connect. Under DisconnectAll the target
        /// is LastKnownSsid, which the disconnect branch records, so the network dropped when the
        /// LAN came up is rejoined when it goes down: connected to Office with the LAN coming up,
        /// the disconnect stores Office and a later LAN-down call reconnects to Office. Under
        /// SSIDToManage the target is ManagedWifiSsid; other options change nothing.
        /// </summary>
        static public void SwitchWiFi(int eventId, bool isLanUp)
        {
            WaitForExistingOperationToFinish(eventId);

            Switching switching = isLanUp ? Switching.Disconnect : Switching.Connect;
            try
            {
                string managedSsid = Configuration.OnlyConfiguration.WifiOption == WifiOptions.DisconnectAll ? Configuration.OnlyConfiguration.LastKnownSsid : Configuration.OnlyConfiguration.ManagedWifiSsid;
                if (switching == Switching.Connect)
                {
                    if ((Configuration.OnlyConfiguration.WifiOption == WifiOptions.DisconnectAll || Configuration.OnlyConfiguration.WifiOption == WifiOptions.SSIDToManage) && !Utilities.IsEmpty(managedSsid))
                    {
                        foreach (WlanClient.WlanInterface wlanIface in GetWifiInterfaces())
                        {
                            var networks = wlanIface.GetAvailableNetworkList(0);
                            if (networks != null)
                            {
                                foreach (NativeWifi.Wlan.WlanAvailableNetwork network in networks)
                                {
                                    string ssid = network.dot11Ssid.ToSsidString();
                                    if (ssid == managedSsid)
                                    {
                                        if ((network.flags & NativeWifi.Wlan.WlanAvailableNetworkFlags.Connected) != 0)
                                        {
                                            // Already connected to the target on this interface,
                                            // so scanning its list stops; break leaves only the
                                            // inner loop, and other interfaces are still checked.
                                            break;
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // The network's own profile, whose name may differ from its SSID;
                                                // an entry without one tries the SSID as the profile name.
                                                wlanIface.Connect(NativeWifi.Wlan.WlanConnectionMode.Profile, NativeWifi.Wlan.Dot11BssType.Any, Utilities.IsEmpty(network.profileName) ? managedSsid : network.profileName);
                                                // Keeps LastKnownSsid current so a DisconnectAll
                                                // reconnect returns to this network.
                                                Configuration.OnlyConfiguration.LastKnownSsid = ssid;
                                                break;
                                            }
                                            catch (Exception ex)
                                            {
                                                Utilities.LogError(string.Format("Unable to connect to Wi-Fi network {0}.", managedSsid), ex);
                                                // A failed connect is logged and ends the scan of
                                                // this interface only; the next interface is still
                                                // tried.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    bool isDisconnectAll = (Configuration.OnlyConfiguration.WifiOption == WifiOptions.DisconnectAll);
                    if (isDisconnectAll || (Configuration.OnlyConfiguration.WifiOption == WifiOptions.SSIDToManage && !Utilities.IsEmpty(Configuration.OnlyConfiguration.ManagedWifiSsid)))
                    {
                        foreach (WlanClient.WlanInterface wlanIface in GetWifiInterfaces())
                        {
                            var networks = wlanIface.GetAvailableNetworkList(0);
                            if (networks != null)
                            {
                                foreach (NativeWifi.Wlan.WlanAvailableNetwork network in networks)
                                {
                                    string ssid = network.dot11Ssid.ToSsidString();
                                    // DisconnectAll drops whatever network is connected;
                                    // SSIDToManage drops only the managed one.
                                    if (isDisconnectAll || ssid == managedSsid)
                                    {
                                        if ((network.flags & NativeWifi.Wlan.WlanAvailableNetworkFlags.Connected) == NativeWifi.Wlan.WlanAvailableNetworkFlags.Connected)
                                        {
                                            wlanIface.Disconnect();
                                            // The dropped SSID is saved so a later connect under
                                            // DisconnectAll can return to it.
                                            Configuration.OnlyConfiguration.LastKnownSsid = ssid;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    // Refreshes the stored LAN status with a fresh IsLanUp check, ignoring errors
                    // so they cannot prevent the release below.
                    Configuration.OnlyConfiguration.LastLanStatus = IsLanUp();
                }
                catch (Exception)
                {
                }

                // Released in finally, so an exception during the switch does not leave later
                // callers waiting.
                runningEventId = -1;
            }
        }

        /// <summary>
        /// The first Ethernet connection that is up, has a non-blank DNS suffix and is not excluded
        /// makes the LAN count as up; with no such connection the result is false.
        /// </summary>
        public static bool IsLanUp()
        {
            IDictionary<string, PSConnection> connections = PSConnection.GetConnections();

            bool result = false;
            foreach (KeyValuePair<string, PSConnection> pair in connections)
            {
                PSConnection connection = pair.Value;
                if (connection.NetworkInterfaceType == NetworkInterfaceType.Ethernet && connection.OperationalStatus == OperationalStatus.Up && !Utilities.IsEmpty(connection.DnsSuffix.Trim()) && !IsConnectionExcluded(connection))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Any error while checking the exclusion list counts the adapter as excluded, so the LAN
        /// is then treated as not up.
        /// </summary>
        public static bool IsConnectionExcluded(PSConnection connection)
        {
            bool result = true;
            try
            {
                result = AdapterIsExcluded(Configuration.OnlyConfiguration.EthernetExclusionsByDescription, connection);
            }
            catch (Exception)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Matches each exclusion as a case-sensitive substring of the trimmed adapter description:
        /// for the description USB Ethernet Adapter #2, an exclusion of USB matches but usb does
        /// not. An unreadable description becomes empty and matches no non-empty exclusion, while
        /// an empty exclusion matches every adapter.
        /// </summary>
        public static bool AdapterIsExcluded(IList<CustomSetting> exclusionList, PSConnection connection)
        {
            string description = "";
            bool result = false;
            try { description = connection.AdapterDescription.Trim(); }
            catch (Exception) { }
            foreach (CustomSetting exclusion in exclusionList)
            {
                if (description.Contains(exclusion.Description))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads only the first SSIDLength bytes and turns each byte into one char of the same
        /// code, so an ASCII SSID comes back unchanged and any other byte becomes a separate char.
        /// </summary>
        public static string ToSsidString(this NativeWifi.Wlan.Dot11Ssid ssid)
        {
            string result = string.Empty;
            for (int i = 0; i < (int)ssid.SSIDLength; i++)
            {
                result = result  + (char)ssid.SSID[i];
            }
            return result;
        }

        /// <summary>
        /// The SSID connected on the Wi-Fi interfaces, or on the one with the given description.
        /// </summary>
        public static string GetCurrentlyConnectedWifi(string interfaceDescription = null)
        {
            String ssid = null;
            try
            {
                // A null description lets every interface through the filter.
                foreach (WlanClient.WlanInterface wlanIface in GetWifiInterfaces().Where(i => interfaceDescription == null || i.InterfaceDescription == interfaceDescription))
                {
                    var networks = wlanIface.GetAvailableNetworkList(0);
                    if (networks != null)
                    {
                        foreach (NativeWifi.Wlan.WlanAvailableNetwork network in networks)
                        {
                            try
                            {
                                if ((network.flags & NativeWifi.Wlan.WlanAvailableNetworkFlags.Connected) == NativeWifi.Wlan.WlanAvailableNetworkFlags.Connected)
                                {
                                    ssid = network.dot11Ssid.ToSsidString();
                                    // Stops at the first connected network on an interface, but
                                    // later interfaces are still scanned, so the last interface
                                    // with a connection sets the result; errors are swallowed,
                                    // leaving null or the last SSID found.
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return ssid;
        }

        /// <summary>
        /// Returns the WLAN client's interfaces, or an empty list when they come back null,
        /// latching WifiBroken so every later call skips the client.
        /// </summary>
        static IEnumerable<WlanClient.WlanInterface> GetWifiInterfaces()
        {
            IEnumerable<WlanClient.WlanInterface> result = null;
            if (!WifiBroken) { result = Configuration.WifiClient.Interfaces; };
            if (result == null)
            {
                WifiBroken = true;
                Utilities.LogInformation("Wifi interfaces not found. WlanSvc is probably not running.");
                result = new List<WlanClient.WlanInterface>();
            }
            return result;
        }
    }
}
