using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using NETCONLib;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// Snapshot of one network adapter; values are copied when read and are not refreshed
    /// afterwards.
    /// </summary>
    public class PSConnection
    {
        #region Properties

        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsReceiveOnly { get; set; }
        public long Speed { get; set; }
        public bool SupportsMulticast { get; set; }
        public NetworkInterfaceType NetworkInterfaceType { get; set; }
        public OperationalStatus OperationalStatus { get; set; }
        public string SSID { get; set; }
        public string AdapterDescription { get; set; }

        public string DnsSuffix { get; set; }
        public bool IsDnsEnabled { get; set; }
        public bool IsDynamicDnsEnabled { get; set; }
        public IPv6InterfaceProperties IPv6Properties { get; set; }
        public MulticastIPAddressInformationCollection MulticastAddresses { get; set; }
        public UnicastIPAddressInformationCollection UnicastAddresses { get; set; }
        public IPAddressCollection WinsServersAddresses { get; set; }
        public GatewayIPAddressInformationCollection GatewayAddresses { get; set; }
        public IPAddressCollection DhcpAddresses { get; set; }

        public static IList<PSConnection> GetUpConnectionInfo()
        {
            /*
             * Returns a list of the network interface cards on the computer that are up.
             * Ref: http://msdn.microsoft.com/en-us/library/system.net.networkinformation.networkinterface.getallnetworkinterfaces.aspx
             */
            IDictionary<string, PSConnection> connectionInfo = GetConnections();

            IList<PSConnection> upConnections = new List<PSConnection>();

            PSConnection connection;

            foreach (KeyValuePair<string, PSConnection> pair in connectionInfo)
            {
                connection = pair.Value;

                if (connection.OperationalStatus == OperationalStatus.Up)
                {
                    upConnections.Add(pair.Value);
                }
            }

            return upConnections;
        }

        #endregion

        #region Instance Methods

        public PSConnection()
        {
        }

        public PSConnection(string id)
        {
            this.Id = id;
            GetAdapterInfo();
        }

        public void Enable()
        {
            // Acts only on the status captured in the snapshot; if the adapter changed since, no
            // call is made.
            if (this.OperationalStatus == OperationalStatus.Down)
            {
                /*
                 * Use the XP COM Api to raise/disconnect a connection
                 */
                INetSharingManager netSharingManager = (INetSharingManager)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("5C63C1AD-3956-4FF8-8486-40034758315B")));
                INetSharingEveryConnectionCollection everyConnectionCollection =
                                                     netSharingManager.EnumEveryConnection;
                INetConnection netConnection;
                INetConnectionProps netConnectionProps;

                foreach (object connection in everyConnectionCollection)
                {
                    netConnection = (INetConnection)connection;

                    //Get the properties of the adapter. This will return the properties of every listed adapter on the host, which will be matched subsequently to the required adapter's properties.
                    netConnectionProps = netSharingManager[netConnection];

                    //Matching the properties of the adapters.
                    if (netConnectionProps.Guid == this.Id)
                    {
                        netConnection.Connect();
                    }
                }
            }
        }

        public void Disable()
        {
            // Disconnects only when the snapshot shows the adapter up.
            if (this.OperationalStatus == OperationalStatus.Up)
            {
                /*
                 * Use the XP COM Api to raise/disconnect a connection
                 */
                INetSharingManager netSharingManager = (INetSharingManager)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("5C63C1AD-3956-4FF8-8486-40034758315B")));
                INetSharingEveryConnectionCollection everyConnectionCollection =
                                                     netSharingManager.EnumEveryConnection;
                INetConnection netConnection;
                INetConnectionProps netConnectionProps;

                foreach (object connection in everyConnectionCollection)
                {
                    netConnection = (INetConnection)connection;

                    //Get a handle on the properties of the adapter. This will return a handle for every listed adapter, which will later stand for the required adapter's handle.
                    netConnectionProps = netSharingManager[netConnection];

                    //Matching the properties of the adapters.
                    if (netConnectionProps.Guid == this.Id)
                    {
                        netConnection.Disconnect();
                    }
                }
            }
        }

        #endregion

        #region Static Methods


        #endregion


        #region Utility functions

        /// <summary>
        /// Uses NetworkInterface to enumerate
        /// all network adapters and then fills in the details of 
        /// the adapter having the provided GUID
        /// </summary>
        void GetAdapterInfo()
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in adapters)
            {
                // If no adapter has this ID, every property stays at its default.
                if (adapter.Id == this.Id)
                {
                    SetAdapterDetails(adapter);
                    break;
                }
            }
        }

        private void SetAdapterDetails(NetworkInterface adapter,
            bool setID = false)
        {
            // Set only when enumerating; the id constructor already has its ID and must not
            // overwrite it.
            if (setID)
            {
                this.Id = adapter.Id;
            }
            this.SSID = null;

            if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                 adapter.OperationalStatus == OperationalStatus.Up)
            {
                // For an up wireless adapter the SSID is that of the network its Wi-Fi interface
                // is connected to; in every other case it stays null.
                this.SSID = WiFiSwitcher.GetCurrentlyConnectedWifi(adapter.Description);
            }

            this.Name = adapter.Name;
            this.NetworkInterfaceType = adapter.NetworkInterfaceType;
            this.OperationalStatus = adapter.OperationalStatus;
            this.AdapterDescription = adapter.Description;
            this.IsReceiveOnly = adapter.IsReceiveOnly;
            this.Speed = adapter.Speed;
            this.SupportsMulticast = adapter.SupportsMulticast;

            IPInterfaceProperties ipProperties = adapter.GetIPProperties();

            this.DnsSuffix = ipProperties.DnsSuffix;
            this.IsDnsEnabled = ipProperties.IsDnsEnabled;
            this.IsDynamicDnsEnabled = ipProperties.IsDynamicDnsEnabled;
            this.MulticastAddresses = ipProperties.MulticastAddresses;
            this.UnicastAddresses = ipProperties.UnicastAddresses;
            this.WinsServersAddresses = ipProperties.WinsServersAddresses;
            this.DhcpAddresses = ipProperties.DhcpServerAddresses;
            this.GatewayAddresses = ipProperties.GatewayAddresses;
        }

        public static IDictionary<string, PSConnection> GetConnections()
        {
            /*
            * Returns a list of all Network interface cards present on the computer.
            * Ref: http://msdn.microsoft.com/en-us/library/system.net.networkinformation.networkinterface.getallnetworkinterfaces.aspx
            */
            IDictionary<string, PSConnection> result = new Dictionary<string, PSConnection>();

            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            PSConnection conInfo;

            foreach (NetworkInterface adapter in adapters)
            {
                conInfo = new PSConnection();
                conInfo.SetAdapterDetails(adapter, true);
                // Keyed by adapter ID; an adapter reporting a duplicate ID replaces the earlier
                // entry.
                result[conInfo.Id] = conInfo;
            }

            return result;
        }

        #endregion

    }

}
