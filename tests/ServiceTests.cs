/*
 * Runs the real service end to end through RunningService, calling its net.tcp endpoint as the
 * front end would, against the emulated registry and Wi-Fi file from TestEnvironment. Each test
 * starts from Reset with OfficeNet connected and GuestNet available. Any corporate policy a test
 * needs is written before the service starts. Results are checked in the registry, the
 * Configuration singleton and the Wi-Fi file. Event handlers such as network change and session
 * switch are called directly by name.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Melreren.AlvaDex;
using Microsoft.Win32;
using Xunit;
using static AlvaDex.Tests.TestEnvironment;

namespace AlvaDex.Tests
{
    public class ServiceTests
    {
        const string Wifi = "Intel Wireless";

        public ServiceTests()
        {
            Reset(Wifi + "\tOfficeNet\tOfficeNet\t1", Wifi + "\tGuestNet\tGuestNet\t0");
        }

        /// <summary>
        /// OpenSubKey opens the key read-only and returns null when the key is missing, which the
        /// expired-trial test relies on.
        /// </summary>
        static RegistryKey PolicyKey(string subKey)
        {
            return Registry.LocalMachine.OpenSubKey(@"Software\Policies\Melreren\AlvaDex\" + subKey);
        }

        /// <summary>
        /// Corporate profiles as an administrator's policy puts them in the registry.
        /// </summary>
        static void WriteCorporateProfiles(params ProfileInfo[] infos)
        {
            // Each profile is serialized under a Profiles node and written straight into the
            // policy registry, where the service finds it as a corporate profile when it starts.
            var profiles = new PsMetadata("Profiles");
            foreach (var info in infos)
                profiles.AddChild(new Profile(info).ToMetadata(false));
            Assert.True(RegistryConfigurationData.WriteMetadataToRegistry(null, profiles));
        }

        [Fact]
        public void FirstStartWritesTheTrialSavesWifiInterfacesAndOpensTheEndpointUntilStop()
        {
            WriteCorporateProfiles(ProfileInfo("Office", 1, false, false, Query("QUERY.Ssid", "OfficeNet")));
            var user = NewUser();
            using (var service = new RunningService())
            {
                // Starting with one corporate profile and no stored expiry makes the service write
                // a 60-day trial expiry under ApplicationSettings and record the Wi-Fi adapter
                // name taken from the state file.
                string expiry = (string)PolicyKey("ApplicationSettings").GetValue("Expiry");
                Assert.True(Trial.CheckDateString(expiry));
                Assert.Equal(60, Trial.DaysRemaining(expiry));
                Assert.Equal(Wifi, RegistryConfigurationData.GetCorporateMetaDataFromRegistry().GetChild("WiFi")["WifiInterfaceNames"]);

                var login = service.Channel.UserLogin(user);
                Assert.True(login.Successful);
                Assert.Equal(60, login.TrialDaysToRun);
                // OfficeNet is connected in the state file, so the SSID query makes Office the
                // current profile.
                Assert.Equal("Office", service.Channel.GetCurrentProfileSummaryInfo(user).Name);
            }
            // After Dispose has run OnStop, a new channel to the same address fails, which shows
            // the endpoint was closed.
            var factory = new ChannelFactory<IWcfService>(new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:8523/AlvaDex");
            Assert.ThrowsAny<Exception>(() => factory.CreateChannel().UserLogin(user));
        }

        [Fact]
        public void SeveralCorporateProfilesWithoutAStoredTrialMeanExpired()
        {
            // With two corporate profiles and no stored expiry, the trial counts as expired.
            // Logins fail with TrialExpired and no ApplicationSettings key is written, unlike the
            // single-profile case.
            WriteCorporateProfiles(ProfileInfo("A", 1), ProfileInfo("B", 2));
            using (var service = new RunningService())
            {
                Assert.True(Configuration.OnlyConfiguration.TrialExpired);
                var login = service.Channel.UserLogin(NewUser());
                Assert.False(login.Successful);
                Assert.Equal(LoginResult.FailureReasons.TrialExpired, login.FailureReason);
                Assert.Null(PolicyKey("ApplicationSettings"));
            }
        }

        [Fact]
        public void LoginLoadsTheUsersProfilesAnotherUserIsLoggedInAndLogoutClears()
        {
            var alice = NewUser("alice");
            var bob = NewUser("bob");
            using (var service = new RunningService())
            {
                Assert.True(service.Channel.UserLogin(alice).Successful);
                Assert.False(service.Channel.IsAdminModeAllowed(alice));
                var mine = new ProfileCollection();
                mine.Profiles.Add(ProfileInfo("Home", 1, true, false, Query("QUERY.Ssid", "OfficeNet")));
                Assert.True(service.Channel.SaveProfiles(mine, false, true, false, alice));

                // A call on behalf of bob makes bob the configuration's user, and his profile list
                // is empty, so alice's saved Home profile is not visible to him.
                Assert.Empty(service.Channel.GetProfileSummaryCollection(bob).profiles);
                Assert.Equal("bob", Configuration.OnlyConfiguration.UserName);

                // Asking again for alice loads her profiles back, flagged as user profiles.
                var summaries = service.Channel.GetProfileSummaryCollection(alice).profiles;
                Assert.Equal("Home", summaries.Single().Name);
                Assert.True(summaries.Single().IsUserProfile);
                Assert.True(service.Channel.UserLogout());
                Assert.Null(Configuration.OnlyConfiguration.UserSid);
            }
        }

        [Fact]
        public void ProfilesAreSavedReadBackSetAndEvaluated()
        {
            var admin = NewUser("admin");
            using (var service = new RunningService())
            {
                service.Channel.UserLogin(admin);
                var corporate = new ProfileCollection();
                var office = ProfileInfo("Office", 1, false, false, Query("QUERY.Ssid", "OfficeNet"));
                var guest = ProfileInfo("Guest", 2, false, false, Query("QUERY.Ssid", "GuestNet"));
                corporate.Profiles.AddRange(new[] { office, guest });
                Assert.True(service.Channel.SaveProfiles(corporate, true, true, false, admin));
                // Clearing the in-memory list and then refreshing shows that the saved profiles
                // come back from the registry in their saved order.
                Configuration.OnlyConfiguration.CorporateProfiles.Clear();
                service.Channel.RefreshConfigurationFromRegistry();

                var all = service.Channel.GetProfileCollection(admin).Profiles;
                Assert.Equal(new[] { "Office", "Guest" }, all.Select(p => p.ProfileName));
                Assert.Equal("OfficeNet", all[0].Queries.Single().QueryValue);
                Assert.Equal(office.ID, service.Channel.GetCurrentProfileGuid(admin));

                Assert.True(service.Channel.SetCurrentProfile(guest.ID, admin));
                Assert.Equal("Guest", service.Channel.GetCurrentProfileInfo(admin).ProfileName);
                // An unknown GUID is refused. EvaluateProfile still reports Office, whose query
                // matches, after the manual switch to Guest.
                Assert.False(service.Channel.SetCurrentProfile(Guid.NewGuid().ToString(), admin));
                Assert.Equal("Office", service.Channel.EvaluateProfile(admin).Name);
                // RunAction returns false for an action name the service does not know.
                Assert.False(service.Channel.RunAction(new ActionInfo(office.ID) { ActionName = "ACTION.Unknown" }, admin));
            }
        }

        [Fact]
        public void SettingsAreSavedAndReadBackAtTheNextStart()
        {
            var user = NewUser();
            var settings = new Settings();
            settings.AddDictionary(new System.Collections.Generic.Dictionary<string, string>
                { { "WifiOption", "3" }, { "ManagedSsid", "GuestNet" } }, Settings.Collection.WiFiSettings);
            // The exclusion list is a single string whose entries are separated by U+FF00. After
            // the restart, the configuration holds them as two exclusions in the same order.
            settings.AddDictionary(new System.Collections.Generic.Dictionary<string, string>
                { { "ShowBalloonNotifications", "1" }, { "EthernetExclusionsByDescription", "VirtualBox\uFF00Hyper-V" }, { "UserExplanationText", "Hello" } },
                Settings.Collection.ApplicationSettings);
            // The settings are saved in one service run and read in the next one.
            using (var service = new RunningService())
                Assert.True(service.Channel.SaveSettings(settings, user, true));
            using (var service = new RunningService())
            {
                var wifi = service.Channel.GetSettings(user).GetDictionary(Settings.Collection.WiFiSettings);
                var app = service.Channel.GetSettings(user).GetDictionary(Settings.Collection.ApplicationSettings);
                Assert.Equal("3", wifi["WifiOption"]);
                Assert.Equal("GuestNet", wifi["ManagedSsid"]);
                Assert.Equal("1", app["ShowBalloonNotifications"]);
                Assert.Equal("Hello", app["UserExplanationText"]);
                Assert.Equal(new[] { "VirtualBox", "Hyper-V" }, Configuration.OnlyConfiguration.EthernetExclusionsByDescription.Select(e => e.Description));
                Assert.True(Trial.CheckDateString(Configuration.OnlyConfiguration.ExpiryDateString));
            }
        }

        [Fact]
        public void ExportToAdmxWritesTheFourFilesAndRemembersThePath()
        {
            var user = NewUser();
            // A unique folder under the test root keeps files from other exports out of the
            // checks.
            string dir = Path.Combine(Root, "admx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (var service = new RunningService())
            {
                service.Channel.UserLogin(user);
                var corporate = new ProfileCollection();
                corporate.Profiles.Add(ProfileInfo("Office", 1, false, false, Query("QUERY.DnsSuffix", "corp.example.com")));
                service.Channel.SaveProfiles(corporate, true, false, false, user);

                string result = service.Channel.ExportToAdmx(Path.Combine(dir, "AlvaDex.admx"));
                Assert.StartsWith("0Four files created", result);
                string admx = File.ReadAllText(Path.Combine(dir, "AlvaDex.admx"));
                // Besides the named .admx, a root .admx and en-US .adml files for both are written
                // next to it, and the corporate query value appears in the exported text.
                string adml = File.ReadAllText(Path.Combine(dir, "en-US", "AlvaDex.adml"));
                Assert.True(File.Exists(Path.Combine(dir, "Melreren_Root.admx")));
                Assert.True(File.Exists(Path.Combine(dir, "en-US", "Melreren_Root.adml")));
                Assert.Contains("corp.example.com", admx + adml);
                Assert.Contains("logo image file for the user profiles", adml);
                // The export's folder, not the file path, is remembered as LastADMXExportPath,
                // both in the local settings returned to the user and in the registry.
                Assert.Equal(dir, service.Channel.GetLocalSettings(user).GetDictionary(Settings.Collection.LocalSettings)["LastADMXExportPath"]);
                Assert.Equal(dir, RegistryConfigurationData.GetCorporateMetaDataFromRegistry().GetChild("LocalSettings")["LastADMXExportPath"]);
            }
        }

        [Fact]
        public void ANetworkChangeActivatesTheProfileThatNowMatches()
        {
            var user = NewUser();
            // Starts and stops the service once before the two corporate profiles exist. The
            // expired-trial test shows that two profiles without a stored trial block login, and
            // here login must succeed.
            new RunningService().Dispose();
            WriteCorporateProfiles(ProfileInfo("Office", 1, false, false, Query("QUERY.Ssid", "OfficeNet")),
                                   ProfileInfo("Guest", 2, false, false, Query("QUERY.Ssid", "GuestNet")));
            // GuestNet is now the connected network, so login activates Guest.
            File.WriteAllLines(WlanState, new[] { Wifi + "\tGuestNet\tGuestNet\t1" });
            using (var service = new RunningService())
            {
                Assert.True(service.Channel.UserLogin(user).Successful);
                Assert.Equal("Guest", Configuration.OnlyConfiguration.ActiveProfile.ProfileName);
                File.WriteAllLines(WlanState, new[] { Wifi + "\tOfficeNet\tOfficeNet\t1" });
                // After the state file switches to OfficeNet, calling the address-changed handler
                // directly re-runs the check, and Office becomes active.
                service.Invoke("NetworkChange_NetworkAddressChanged", null, EventArgs.Empty);
                Assert.Equal("Office", Configuration.OnlyConfiguration.ActiveProfile.ProfileName);
            }
        }

        [Fact]
        public void WithoutALanTheManagedSsidIsConnected()
        {
            var wifi = new PsMetadata("WiFi");
            // WifiOption is stored as the numeric value of SSIDToManage, with GuestNet as the
            // network to manage.
            wifi["WifiOption"] = ((int)WifiOptions.SSIDToManage).ToString();
            wifi["ManagedSsid"] = "GuestNet";
            RegistryConfigurationData.WriteMetadataToRegistry(null, wifi);
            using (var service = new RunningService())
            {
                Assert.False(WiFiSwitcher.IsLanUp());
                // Polls up to 50 times at 100 ms each, about five seconds, before checking that
                // the file shows GuestNet connected and OfficeNet disconnected.
                for (int i = 0; i < 50 && WiFiSwitcher.GetCurrentlyConnectedWifi() != "GuestNet"; i++)
                    Thread.Sleep(100);
                Assert.Contains(Wifi + "\tGuestNet\tGuestNet\t1", File.ReadAllLines(WlanState));
                Assert.Contains(Wifi + "\tOfficeNet\tOfficeNet\t0", File.ReadAllLines(WlanState));
            }
        }

        [Fact]
        public void ALogoffClearsTheUserButALockDoesNot()
        {
            var user = NewUser();
            using (var service = new RunningService())
            {
                service.Channel.UserLogin(user);
                // A lock keeps the logged-in user; a logoff clears both the SID and the name.
                service.Invoke("SystemEvents_SessionSwitch", null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock));
                Assert.Equal(user.Sid, Configuration.OnlyConfiguration.UserSid);
                service.Invoke("SystemEvents_SessionSwitch", null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLogoff));
                Assert.Null(Configuration.OnlyConfiguration.UserSid);
                Assert.Null(Configuration.OnlyConfiguration.UserName);
            }
        }
    }
}
