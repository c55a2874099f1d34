/*
 * Finds Wi-Fi adapters through WMI's Win32_NetworkAdapter class and turns them on or off by
 * calling that class's Enable and Disable methods. GetWifiDevices returns the adapters whose
 * Description is in the given name list, and that list is passed to TurnOffWireless or
 * TurnOnWireless. Errors are logged and swallowed. A failed query returns whatever adapters were
 * collected before it failed, and a failed call on one adapter does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Melreren.AlvaDex;

namespace CommonFunctions
{
    /// <summary>
    /// Network adapter functions over WMI (Win32_NetworkAdapter). Failures are logged, not thrown,
    /// so the service goes on without them.
    /// </summary>
    public static class PSNetFuncs
    {
        /// <summary>
        /// Gets the WMI adapter objects whose description is one of the Wi-Fi interface names.
        /// </summary>
        public static IList<ManagementObject> GetWifiDevices(IList<string> interfaceNames)
        {
            IList<ManagementObject> result = new List<ManagementObject>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter"))
                {
                    foreach (ManagementObject adapter in searcher.Get())
                    {
                        // This is an exact, case-sensitive match on Description; a null
                        // description becomes "" through Convert.ToString.
                        if (interfaceNames.Contains(Convert.ToString(adapter["Description"])))
                        {
                            result.Add(adapter);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error getting the Wi-Fi adapters from WMI.", ex);
            }
            return result;
        }

        public static void TurnOffWireless(IList<ManagementObject> wifiDevices)
        {
            InvokeOnEach(wifiDevices, "Disable");
        }

        public static void TurnOnWireless(IList<ManagementObject> wifiDevices)
        {
            InvokeOnEach(wifiDevices, "Enable");
        }

        static void InvokeOnEach(IList<ManagementObject> wifiDevices, string methodName)
        {
            // A null list does nothing.
            if (wifiDevices == null) return;
            foreach (ManagementObject device in wifiDevices)
            {
                try
                {
                    // The method is called with no arguments and its WMI return code is not
                    // checked, so only exceptions get logged.
                    device.InvokeMethod(methodName, null);
                }
                catch (Exception ex)
                {
                    Utilities.LogError(string.Format("Error calling {0} on a Wi-Fi adapter.", methodName), ex);
                }
            }
        }
    }
}
