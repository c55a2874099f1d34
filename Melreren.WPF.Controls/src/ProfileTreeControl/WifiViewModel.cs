/*
 * Holds a profile's managed-WiFi settings as a tree node with its own options tab. The constructor
 * turns one WifiOptions value into four bool dependency properties, one per option, and hands this
 * view model to a TabBodyWifiOptions control. GetWifiOption folds the flags back into a single
 * value, and ToWiFiInfo packages that value with the SSID. The saved option is therefore whatever
 * the flags say at call time, not the mode passed to the constructor.
 */
using Melreren.AlvaDex;
using System.Collections.Generic;
using System.Windows;

namespace Melreren.WPF.Controls.ProfileTreeControl
{
    public class WifiViewModel : RootTreeNodeViewModel
    {
        public TabBodyWifiOptions UIControl;

        public static readonly DependencyProperty NoManagedWifiProperty =
            DependencyProperty.Register(nameof(NoManagedWifi), typeof(bool), typeof(WifiViewModel));


        public static readonly DependencyProperty DisableWifiProperty =
            DependencyProperty.Register(nameof(DisableWifi), typeof(bool), typeof(WifiViewModel));

        public static readonly DependencyProperty DisconnectAllProperty =
            DependencyProperty.Register(nameof(DisconnectAll), typeof(bool), typeof(WifiViewModel));

        public static readonly DependencyProperty SSIDToManageProperty =
           DependencyProperty.Register(nameof(SSIDToManage), typeof(bool), typeof(WifiViewModel));

        public string SSID { get; set; }

        public WifiViewModel(WifiOptions mode, string ssid, bool enabled)
             : base(enabled)
        {
            ImageSource = "/Melreren.WPF.Controls;component/Images/Wifi_signal32.png";
            Name = "Managed WiFi";
            SSID = ssid;
            // Flags are set before the tab body is built, so the control receives a view model
            // that already matches mode.
            SetWifiProperties(mode);
            UIControl = new TabBodyWifiOptions(this);
            TabBody = UIControl;
        }

        private void SetWifiProperties(WifiOptions mode)
        {
            // Exactly one flag becomes true for each of the four listed modes. For example,
            // DisconnectAll sets only DisconnectAll, and GetWifiOption maps that back to
            // DisconnectAll.
            NoManagedWifi = (mode == WifiOptions.NoManagedWifi);
            DisableWifi = mode == WifiOptions.DisableWifi;
            DisconnectAll = mode == WifiOptions.DisconnectAll;
            SSIDToManage = mode == WifiOptions.SSIDToManage;
        }

        public bool NoManagedWifi
        {
            get { return (bool)GetValue(NoManagedWifiProperty); }
            set { SetValue(NoManagedWifiProperty, value); }
        }

        public bool DisableWifi
        {
            get { return (bool)GetValue(DisableWifiProperty); }
            set { SetValue(DisableWifiProperty, value); }
        }

        public bool DisconnectAll
        {
            get { return (bool)GetValue(DisconnectAllProperty); }
            set { SetValue(DisconnectAllProperty, value); }
        }


        public bool SSIDToManage
        {
            get { return (bool)GetValue(SSIDToManageProperty); }
            set { SetValue(SSIDToManageProperty, value); }
        }

        /// <summary>
        /// Always a one-tab list holding the WiFi options body, paired with 0.
        /// </summary>
        public override System.Tuple<int, IList<TabBodyControl>> GetTabBodies()
        {
            IList<TabBodyControl> tabs = new List<TabBodyControl>();
            tabs.Add(TabBody);
            return new System.Tuple<int, IList<TabBodyControl>>(0, tabs);
        }

        /// <summary>
        /// SSID is copied whatever the option, so it is kept even when the option is not
        /// SSIDToManage.
        /// </summary>
        public WiFiInfo ToWiFiInfo()
        {
            return new WiFiInfo { WifiOption = GetWifiOption(), Ssid = SSID };
        }

        /// <summary>
        /// Checks flags in a fixed order, Disable before Disconnect before SSIDToManage, so if
        /// several are set the earliest wins; with none set the result is NoManagedWifi.
        /// </summary>
        public WifiOptions GetWifiOption()
        {
            // The NoManagedWifi flag itself is never read, so setting it true has no effect while
            // any other flag is also true.
            if (DisableWifi)
                return WifiOptions.DisableWifi;
            if (DisconnectAll)
               return  WifiOptions.DisconnectAll;
            if (SSIDToManage)
                return WifiOptions.SSIDToManage;
            else
                return WifiOptions.NoManagedWifi;
        }
    }
}
