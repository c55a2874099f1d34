/*
 * Binds a WiFi view model to a tab titled "WiFi". When the SSID group box is enabled or disabled,
 * the group box, its description and its label are recolored black or gray. On enable, keyboard
 * focus also moves to the SSID text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melreren.WPF.Controls
{
    /// <summary>
    /// Interaction logic for TabBodyWifiOptions.xaml
    /// </summary>
    public partial class TabBodyWifiOptions : TabBodyControl
    {
        /// <summary>
        /// Holds the same view model that is set as DataContext.
        /// </summary>
        ProfileTreeControl.WifiViewModel wvm;

        /// <summary>
        /// Calls this() first so InitializeComponent runs before DataContext and TabTitle are set.
        /// </summary>
        public TabBodyWifiOptions(ProfileTreeControl.WifiViewModel wvm) : this()
        {
            this.wvm = wvm;
            DataContext = wvm;
            TabTitle = "WiFi";
        }

        public TabBodyWifiOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every IsEnabled change and sets the colors explicitly for both states.
        /// </summary>
        private void gbWifiSSIDName_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (gbWifiSSIDName.IsEnabled)
            {
                gbWifiSSIDName.Foreground = new SolidColorBrush(Colors.Black);
                textBoxDescription.Foreground = new SolidColorBrush(Colors.Black);
                labelSsid.Foreground = new SolidColorBrush(Colors.Black);
                // Focus moves only on enabling, so the user can type the SSID straight away.
                txtSsid.Focus();
            }
            else
            {
                gbWifiSSIDName.Foreground = new SolidColorBrush(Colors.Gray);
                textBoxDescription.Foreground = new SolidColorBrush(Colors.Gray);
                labelSsid.Foreground = new SolidColorBrush(Colors.Gray);
            }
        }
    }
}
