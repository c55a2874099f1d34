using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melreren.AlvaDex;
using Microsoft.Win32;
using Xunit;
using static AlvaDex.Tests.TestEnvironment;

namespace AlvaDex.Tests
{
    public class AddInTests
    {
        public AddInTests()
        {
            Reset();
        }

        static ActionInfo Action(string name, int ordinal, params string[] settings)
        {
            var info = new ActionInfo(null) { ActionName = name, Ordinal = ordinal, ActionGuid = System.Guid.NewGuid().ToString() };
            for (int i = 0; i < settings.Length; i += 2)
                info[settings[i]] = settings[i + 1];
            return info;
        }

        static ActionInfo CustomSettings()
        {
            return Action("ACTION.CustomSettings", 2, "CustomSettingsName", "Tweaks", "Refresh", "1",
                "0Hive", "CurrentUser", "0KeyString", @"Software\Tweaks", "0PairName", "Text", "0ValueKind", "String", "0PairValue", "hello",
                "1Hive", "CurrentUser", "1KeyString", @"Software\Tweaks", "1PairName", "Count", "1ValueKind", "DWord", "1PairValue", "-5",
                "2Hive", "CurrentUser", "2KeyString", @"Software\Tweaks", "2PairName", "Big", "2ValueKind", "QWord", "2PairValue", "8589934592",
                "3Hive", "CurrentUser", "3KeyString", @"Software\Tweaks", "3PairName", "Blob", "3ValueKind", "Binary", "3PairValue", "0aff",
                "4Hive", "CurrentUser", "4KeyString", @"Software\Tweaks", "4PairName", "Lines", "4ValueKind", "MultiString", "4PairValue", "a\uFF00b",
                "5Hive", "LocalMachine", "5KeyString", @"Software\Tweaks", "5PairName", "Path", "5ValueKind", "ExpandString", "5PairValue", "%TEMP%");
        }

        [Fact]
        public void TheFourFactoriesLoadIntoTheService()
        {
            string log = string.Join("\n", LogEntries());
            foreach (var name in new[] { "ACTION.Branding", "ACTION.CustomSettings", "ACTION.MapDrives", "ACTION.SetPrinter" })
                Assert.Contains(string.Format("Factory: {0} loaded into service.", name), log);
        }

        [Fact]
        public void AProfileWithEachActionRoundTripsThroughTheRegistry()
        {
            var admin = NewUser("admin");
            var info = ProfileInfo("Office", 1);
            info.Actions.Add(Action("ACTION.Branding", 0, "Wallpaper", "/tmp/w.jpg", "TileMode", "4", "Screensaver", "x.scr",
                "ScreenSaveTimeOut", "5", "ScreenSaverIsSecure", "1", "ManageScreenSaver", "1"));
            info.Actions.Add(Action("ACTION.MapDrives", 1, "MappingsName", "Shares", "0ShareName", @"\\srv\home", "0DriveName", "H:",
                "0PromptForCredentials", "0", "0ReplaceExistingMapping", "1"));
            info.Actions.Add(CustomSettings());
            info.Actions.Add(Action("ACTION.SetPrinter", 3, "Printer", "Office Laser"));
            var sent = info.Actions.ToDictionary(a => a.ActionName, a => a._SettingsCollection.ToDictionary());

            using (var service = new RunningService())
            {
                service.Channel.UserLogin(admin);
                var collection = new ProfileCollection();
                collection.Profiles.Add(info);
                Assert.True(service.Channel.SaveProfiles(collection, true, true, false, admin));
                Configuration.OnlyConfiguration.CorporateProfiles.Clear();
                service.Channel.RefreshConfigurationFromRegistry();

                var back = service.Channel.GetProfileCollection(admin).Profiles.Single();
                Assert.Equal(4, back.Actions.Count);
                foreach (var action in back.Actions)
                    Assert.Equal(sent[action.ActionName].OrderBy(p => p.Key), action._SettingsCollection.ToDictionary().OrderBy(p => p.Key));
            }
        }

        [Fact]
        public void AUsersActionsOnACorporateProfileAreAllKept()
        {
            var user = NewUser();
            var office = ProfileInfo("Office", 1);
            using (var service = new RunningService())
            {
                service.Channel.UserLogin(user);
                var collection = new ProfileCollection();
                collection.Profiles.Add(office);
                Assert.True(service.Channel.SaveProfiles(collection, true, true, false, user));
                foreach (var drive in new[] { "H:", "S:" })
                {
                    var action = Action("ACTION.MapDrives", 0, "MappingsName", drive, "0ShareName", @"\\srv\x", "0DriveName", drive);
                    action.IsUserAction = true;
                    office.Actions.Add(action);
                }
                Assert.True(service.Channel.SaveProfiles(collection, false, true, false, user));
                System.Func<IEnumerable<string>> names = () =>
                    service.Channel.GetProfileCollection(user).Profiles.Single().Actions.Select(a => a["MappingsName"]).OrderBy(n => n);
                service.Channel.UserLogout();
                service.Channel.UserLogin(user);
                Assert.Equal(new[] { "H:", "S:" }, names());
                Assert.True(service.Channel.RefreshConfigurationFromRegistry());
                Assert.Equal(new[] { "H:", "S:" }, names());
            }
        }

        [Fact]
        public void ProfilesAndActionsReadFromMetadataKeepTheirIdAndDisabledState()
        {
            var metadata = new PsMetadata("ACTION.Branding");
            metadata["Enabled"] = "0";
            PsAction action = Configuration.OnlyConfiguration.CreateActionObject("ACTION.Branding", metadata, "profile-id", "action-id");
            Assert.Equal("action-id", action.ActionGuid);
            Assert.Equal("0", action.ToMetadata(false)["Enabled"]);

            var profile = new PsMetadata("profile-id");
            profile["ProfileName"] = "Off";
            profile["Ordinal"] = "1";
            profile["Enabled"] = "0";
            Assert.Equal("0", new Profile("profile-id", profile, Configuration.OnlyConfiguration).ToMetadata(false)["Enabled"]);
        }

        [Fact]
        public void AProfileWhoseActionCannotBeBuiltIsNeitherSavedNorRun()
        {
            var user = NewUser();
            var info = ProfileInfo("Office", 1);
            info.Actions.Add(Action("ACTION.CustomSettings", 0, "0ValueKind", "DWord", "0PairValue", "many"));
            using (var service = new RunningService())
            {
                service.Channel.UserLogin(user);
                var collection = new ProfileCollection();
                collection.Profiles.Add(info);
                Assert.False(service.Channel.SaveProfiles(collection, true, true, false, user));
                Assert.False(service.Channel.RunActions(info, user));
            }
        }

        /// <summary>
        /// An add-in beside the service whose factory fails to construct while Fail is set.
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(IActionFactory))]
        public class BrokenAddIn : Melreren.ActionSetPrinter.ActionFactorySetPrinter
        {
            internal static bool Fail;
            public BrokenAddIn() { if (Fail) throw new System.InvalidOperationException("broken add-in"); }
        }

        [Fact]
        public void TheServiceStartsWhenAnAddInFailsToLoad()
        {
            BrokenAddIn.Fail = true;
            try
            {
                using (var service = new RunningService())
                    Assert.True(service.Channel.UserLogin(NewUser()).Successful);
            }
            finally { BrokenAddIn.Fail = false; }
            Assert.Contains(LogEntries(), e => e.Contains("Error loading factories"));
        }

        [Fact]
        public void RunningABrandingActionWritesTheUsersDesktopSettings()
        {
            var user = NewUser();
            string wallpaper = Path.Combine(Root, "wallpaper.jpg");
            File.WriteAllText(wallpaper, "");
            Registry.Users.CreateSubKey(user.Sid + @"\Control Panel\Desktop").Close();
            using (var service = new RunningService())
            {
                service.Channel.UserLogin(user);
                var info = ProfileInfo("Office", 1);
                info.Actions.Add(Action("ACTION.Branding", 0, "Wallpaper", wallpaper, "TileMode", "4", "Screensaver", "",
                    "ScreenSaveTimeOut", "5", "ScreenSaverIsSecure", "1", "ManageScreenSaver", "1"));
                Assert.True(service.Channel.RunActions(info, user));
            }
            var desktop = Registry.Users.OpenSubKey(user.Sid + @"\Control Panel\Desktop");
            Assert.Equal("6", desktop.GetValue("WallpaperStyle"));
            Assert.Equal("0", desktop.GetValue("TileWallpaper"));
            Assert.Equal("1", desktop.GetValue("ScreenSaveActive"));
            Assert.Null(desktop.GetValue("SCRNSAVE.EXE"));
        }

        [Fact]
        public void RunningCustomSettingsWritesAValueOfEachKind()
        {
            var user = NewUser();
            using (var service = new RunningService())
            {
                service.Channel.UserLogin(user);
                Assert.True(service.Channel.RunAction(CustomSettings(), user));
            }
            using (var key = Registry.Users.OpenSubKey(user.Sid + @"\Software\Tweaks"))
            {
                Assert.Equal("hello", key.GetValue("Text"));
                Assert.Equal(-5, key.GetValue("Count"));
                Assert.Equal(8589934592L, key.GetValue("Big"));
                Assert.Equal(new byte[] { 0x0a, 0xff }, key.GetValue("Blob"));
                Assert.Equal(new[] { "a", "b" }, key.GetValue("Lines"));
                Assert.Equal(RegistryValueKind.QWord, key.GetValueKind("Big"));
            }
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Tweaks"))
                Assert.Equal("%TEMP%", key.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
        }
    }
}
