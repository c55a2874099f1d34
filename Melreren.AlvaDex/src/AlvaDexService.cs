/*
 * Runs the network profile service. OnStart builds the single shared configuration. Outside lite
 * mode it also loads corporate settings, applies the trial expiry rules, records the WiFi
 * interfaces and forces a first profile check. Unless the trial has expired, it then subscribes to
 * network address changes and session switches, and in every case it opens the WCF host. Each
 * address change re-evaluates the LAN/WiFi state and reruns ProfileCheck. LogInUser and LogOutUser
 * fill and clear the user fields of Configuration.OnlyConfiguration, the object every handler here
 * reads and writes.
 */
using System;
using System.Linq;
using System.Threading;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.ServiceModel;
using CommonFunctions;


namespace Melreren.AlvaDex
{
    public partial class AlvaDexService : ServiceBase
    {
        
        /// <summary>
        /// Static, so the host that OnStart opens is the one StopWcfService closes. It stays null
        /// until StartWcfService runs.
        /// </summary>
        internal static ServiceHost wcfServiceHost = null;
        public AlvaDexService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// CreateOnlyConfiguration must come first because every later step reads
        /// Configuration.OnlyConfiguration. In lite mode the corporate load and all trial checks
        /// are skipped, so whatever value TrialExpired already has decides whether events are
        /// subscribed.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Configuration.CreateOnlyConfiguration();
            Configuration.OnlyConfiguration.FirstCheck = false;

            if (!Constants.LiteMode)
            {
                Configuration.LoadCorporateConfiguration(atStartUp: true);

                // With no stored expiry string, more than one corporate profile marks the trial
                // expired at once. Otherwise a fresh string dated 60 days ahead is generated and
                // written to the machine policy key. When a string already exists, it is checked
                // only if there is more than one corporate profile.
                if (Utilities.IsEmpty(Configuration.OnlyConfiguration.ExpiryDateString))
                {
                    if (Configuration.OnlyConfiguration.CorporateProfiles.Count > 1)
                    {
                        Utilities.LogError("Trial period has expired . Service stopping");
                        Configuration.OnlyConfiguration.TrialExpired = true;
                    }
                    else
                    {
                        // Example: starting with an empty string on day D, the string encodes
                        // D+60. DaysRemaining then returns 60 on day D and first goes negative,
                        // -1, on D+61.
                        DateTime expirydate = DateTime.Today.AddDays(60);
                        Configuration.OnlyConfiguration.ExpiryDateString = Trial.GenerateExpiryString(expirydate);                        
                        RegistryConfigurationData.WriteExpiryStringToRegistry(Configuration.OnlyConfiguration.ExpiryDateString);
                    }
                }
                else if (Configuration.OnlyConfiguration.CorporateProfiles.Count > 1)
                    if (!Trial.CheckDateString(Configuration.OnlyConfiguration.ExpiryDateString) || 
                         (Trial.DaysRemaining(Configuration.OnlyConfiguration.ExpiryDateString)<0))
                    {
                        // Reached when the stored string fails its hash check or its date is
                        // before today. An expiry date equal to today still passes, because
                        // DaysRemaining returns 0.
                        Utilities.LogError("Trial period has expired . Service will not detect network events");
                        Configuration.OnlyConfiguration.TrialExpired = true;
                    }

                if (Configuration.OnlyConfiguration.CheckNetworkInterfaces())
                {
                    // Save the wifi interface details such that the UI can pick them up and display correctly
                    RegistryConfigurationData.WriteMetadataToRegistry(null, Configuration.OnlyConfiguration.SaveWiFiSettingsToMetadata());
                }
                // FirstCheck stays false through the corporate load and the interface check, and
                // becomes true just before the first connection check.
                Configuration.OnlyConfiguration.FirstCheck = true;
                // firstTime makes CheckConnectionStatus act even when the LAN status equals the
                // stored LastLanStatus.
                if (Configuration.OnlyConfiguration.WifiOption != WifiOptions.NoManagedWifi)
                    CheckConnectionStatus(firstTime: true);
                // Records the SSID connected at start-up before the forced profile check runs.
                Configuration.OnlyConfiguration.LastKnownSsid = WiFiSwitcher.GetCurrentlyConnectedWifi();
                Configuration.ProfileCheck(forceActions: true);
            }
                        
            // An expired trial leaves both handlers unsubscribed, so network changes and session
            // switches are ignored, but the WCF host below is still opened.
            if(!Configuration.OnlyConfiguration.TrialExpired)
            {
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);                
                SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            }

            StartWcfService();
        }

        private void StartWcfService()
        {
            wcfServiceHost = new ServiceHost(typeof(WcfService));
            wcfServiceHost.Open();
        }

        protected override void OnStop()
        {
            // Removing a handler that was never added, as after an expired trial, does nothing, so
            // OnStop needs no TrialExpired check.
            NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
            SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;

            StopWcfService();
        }

        private void StopWcfService()
        {
            // Close is skipped when the host is already in the Closed state.
            if (wcfServiceHost.State != CommunicationState.Closed)
                wcfServiceHost.Close();
        }

        /// <summary>
        /// Called for every address change. ProfileCheck(false) runs without forcing actions,
        /// unlike the calls at start-up and login.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            if (Configuration.OnlyConfiguration.WifiOption != WifiOptions.NoManagedWifi)
                CheckConnectionStatus();
            Configuration.ProfileCheck(false);
        }

        /// <summary>
        /// Shared counter behind the ids given to WiFi switching threads. It is changed only
        /// through Interlocked.Increment.
        /// </summary>
        private static int eventId = 0;
        private void CheckConnectionStatus(bool firstTime = false)
        {
            bool newLanStatus = WiFiSwitcher.IsLanUp();

            // DisableWifi mode toggles the wireless devices only when the LAN status changes: LAN
            // up turns them off, and LAN down turns them back on.
            if (Configuration.OnlyConfiguration.WifiOption == WifiOptions.DisableWifi)
            {
                if (firstTime || newLanStatus != Configuration.OnlyConfiguration.LastLanStatus)
                {
                    if (newLanStatus)
                        PSNetFuncs.TurnOffWireless(Configuration.OnlyConfiguration.WifiDevices);
                    else
                        PSNetFuncs.TurnOnWireless(Configuration.OnlyConfiguration.WifiDevices);
                    
                    Configuration.OnlyConfiguration.LastLanStatus = newLanStatus;
                }
            }
            else
            {
                // Other modes skip the switch only when the LAN was down and is still down.
                // LastLanStatus is read but not written in this branch.
                if (firstTime || Configuration.OnlyConfiguration.LastLanStatus || newLanStatus) // This stops the enabling being called every time the LAN adapter comes up.
                {
                    // The id is taken atomically before the thread starts, and the mask keeps it
                    // within 1..4096.
                    int id = (Interlocked.Increment(ref eventId) & 4095) + 1;

                    // Each switch runs on its own thread, which is not joined, so the event
                    // handler returns at once; newLanStatus and id are captured per call. Example:
                    // when the counter reaches 4096, 4096 & 4095 is 0 and the id is 1. After the
                    // counter wraps past int.MaxValue, the mask still gives a value in range.
                    Thread thread = new Thread(() =>
                    {
                        WiFiSwitcher.SwitchWiFi(id, newLanStatus);
                    }
                        );
                    thread.Start();
                }
            }
        }
               
        void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Only console disconnect and logoff clear the user. UserAppDir and UserDir keep their
            // values, and the lock is taken on the shared configuration object itself.
            if (e.Reason == SessionSwitchReason.ConsoleDisconnect || e.Reason == SessionSwitchReason.SessionLogoff)
            {
                lock (Configuration.OnlyConfiguration)
                {
                    Configuration.OnlyConfiguration.UserName = null;
                    Configuration.OnlyConfiguration.UserSid = null;
                }
            }
        }

        /// <summary>
        /// Sets the user fields and clears UsingPreviousUserDetails before loading that user's
        /// profiles, so the forced profile check at the end runs against the new user's data.
        /// </summary>
        internal static void LogInUser(UserInfo userInfo)
        {
            Configuration.OnlyConfiguration.UserName = userInfo.Name;
            Configuration.OnlyConfiguration.UserSid = userInfo.Sid;
            Configuration.OnlyConfiguration.UserAppDir = userInfo.AppDir;
            Configuration.OnlyConfiguration.UserDir = userInfo.UserDir;
            Configuration.OnlyConfiguration.UsingPreviousUserDetails = false;

            Configuration.LoadUserProfiles();

            if (Constants.LiteMode)
            {
                // In lite mode a default profile is added only when none is flagged
                // IsDefaultProfile, so repeated logins do not add duplicates.
                if (Configuration.OnlyConfiguration.UserProfiles.FirstOrDefault(p => p.IsDefaultProfile) == null)
                {
                    // DEFINES THE DEFAULT PROFILE
                    ProfileInfo pinfo = new ProfileInfo(hasActions: true, hasQueries: true);
                    pinfo.IsDefaultProfile = true;

                    pinfo.ProfileName = Constants.DefaultProfileName;

                    Configuration.OnlyConfiguration.UserProfiles.Add(new Profile(pinfo));
                }
            }


            Configuration.ProfileCheck(forceActions: true);
        }

        /// <summary>
        /// Clears the name, SID and app directory, but leaves UserDir set.
        /// </summary>
        internal static void LogOutUser()
        {
            Configuration.OnlyConfiguration.UserName = null;
            Configuration.OnlyConfiguration.UserSid = null;
            Configuration.OnlyConfiguration.UserAppDir = null;
        }
    }
}
