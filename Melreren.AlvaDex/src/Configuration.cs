/*
 * Holds the single shared configuration of profiles, WiFi options and application settings. It
 * loads that configuration from the registry and saves it back as PsMetadata trees, and it picks
 * which profile applies to the current network connections. CreateOnlyConfiguration must run
 * before anything else. The private constructor builds the query factories and loads action
 * factories through MEF, and most static methods then lock on and work through the one
 * onlyConfiguration instance. Corporate profiles load before user profiles so user actions can be
 * grafted onto them. The profile check walks corporate, then user, then default profiles and runs
 * the actions of the first that applies. Settings arrive from the front-end as a Settings
 * collection of string dictionaries and are written out again as metadata nodes.
 */
namespace Melreren.AlvaDex 
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.ComponentModel.Composition;
    using System.Security.Principal;
    using System.ComponentModel.Composition.Hosting;
    using System.Collections.Generic;
    using System.Management;
    using NativeWifi;
    using System.Diagnostics;
    using System.Threading;
    using CommonFunctions;

    /// <summary>
    /// Only the private constructor creates instances, so the one instance comes from
    /// CreateOnlyConfiguration and is reached through OnlyConfiguration, the static methods, or the
    /// instance methods called on it.
    /// </summary>
    public sealed class Configuration
    {
        #region -  Declarations  -

        public enum Collection
        {
            Both,
            Corporate,
            User
        }

        /// <summary>
        /// Filled by container.ComposeParts in LoadActionFactories with every IActionFactory export
        /// found in the catalog. It is only read once, to copy the allowed factories into
        /// actionFactories.
        /// </summary>
        [ImportMany(typeof(IActionFactory))]
        private IEnumerable<IActionFactory> importFactories;
        /// <summary>
        /// Keyed by action name with a case-insensitive comparer (set in Initialize). Assigning
        /// through the indexer means a later factory with the same name replaces an earlier one.
        /// </summary>
        IDictionary<string, IActionFactory> actionFactories;
        /// <summary>
        /// Filled only by CreateQueryFactories with the built-in query factories, keyed
        /// case-insensitively by QueryName.
        /// </summary>
        IDictionary<string, IQueryFactory> queryFactories; 
        /// <summary>
        /// Static, and replaced with a new WlanClient every time a Configuration is constructed.
        /// </summary>
        public static WlanClient WifiClient;
        /// <summary>
        /// The single instance, and also the object every lock in this class takes. It stays null
        /// until CreateOnlyConfiguration runs.
        /// </summary>
        private static Configuration onlyConfiguration = null;
        /// <summary>
        /// The last profile whose actions ran through ChangeActiveProfileTo; null until the first
        /// profile applies. It is not cleared when no profile applies.
        /// </summary>
        public Profile ActiveProfile;
        /// <summary>
        /// True only when the corporate metadata value AllowAdminMode is exactly "1". It is re-read
        /// on every corporate load.
        /// </summary>
        public bool AllowAdminMode;
        /// <summary>
        /// Read from ApplicationSettings "Expiry" during a start-up corporate load.
        /// SaveSettingsToRegistry writes it back into the application node.
        /// </summary>
        public string ExpiryDateString;
        public IDictionary<string, string> ApplicationSettings;
        public string CorporateExplanationText;
        public string CorporateLogoImageName;
        public List<Profile> CorporateProfiles;
        public bool EnableShowDesigner;
        /// <summary>
        /// The parsed form of the Ethernet exclusions. EthernetExclusionsString below holds the
        /// text form: GetSettings rebuilds the text from this list, and the loaders rebuild this
        /// list from the text.
        /// </summary>
        public IList<CustomSetting> EthernetExclusionsByDescription = new List<CustomSetting>();
        string EthernetExclusionsString;
        public bool LastLanStatus;
        public Profile LastNotifiedProfile;
        public string LastADMXExportPath;
        public bool PreloadLastUserSettings;
        public bool ShowBalloonNotifications;
        public string UserExplanationText;
        public string UserLogoImageName;
        public List<Profile> UserProfiles;
        /// <summary>
        /// Rebuilt from WifiInterfaceNames on every CheckNetworkInterfaces call.
        /// </summary>
        public IList<ManagementObject> WifiDevices;
        /// <summary>
        /// Names are only ever appended, by the start-up corporate load and by
        /// CheckNetworkInterfaces, never removed. When saved, they are joined with
        /// Constants.PSDelimiter.
        /// </summary>
        public IList<string> WifiInterfaceNames = new List<string>();
        /// <summary>
        /// Assigned from parsed text only when the number is defined in WifiOptions. Otherwise the
        /// previous value stays.
        /// </summary>
        public WifiOptions WifiOption;
        public string ManagedWifiSsid = "";
        /// <summary>
        /// Reset to null whenever corporate profiles are reloaded from a Profiles node.
        /// </summary>
        public string TestLanConnection;
        public bool TrialExpired;
        object networkCheckLock = new object();
        /// <summary>
        /// Holds the id of the most recent PerformNetworkProfileCheck. An older check compares its
        /// own id against it and skips its work once a newer check has replaced it.
        /// </summary>
        string LatestNetworkCheckId;
        public string LastKnownSsid;
        #endregion

        #region - Constructor  -
        /// <summary>
        /// Construction loads every add-in through MEF, so it can be slow and writes log entries
        /// for each factory.
        /// </summary>
        private Configuration()
        {
            Initialize();
        }
        #endregion

        #region -  Properties  -
        /// <summary>
        /// Reads the instance while holding its monitor. Monitor is reentrant, so code already
        /// inside lock(onlyConfiguration) on the same thread can call this without blocking.
        /// </summary>
        public static Configuration OnlyConfiguration
        {
            get
            {
                // Monitor.Enter sets lockTaken only once the lock is held, so the finally block
                // releases only a lock that was actually taken.
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(onlyConfiguration, ref lockTaken);
                    return onlyConfiguration;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(onlyConfiguration);
                    }
                }
            }
        }


        /// <summary>
        /// Path strings stored with the logged-in user's details by SaveLoggedInUserDetails.
        /// </summary>
        public string UserAppDir { get; set; }
        public string UserDir { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// User profiles, shadow actions and the profile check all depend on this being non-empty.
        /// With no SID, LoadUserProfiles returns false, SaveConfigurationToRegistry writes nothing,
        /// and PerformNetworkProfileCheck does nothing.
        /// </summary>
        public string UserSid { get; set; }
        /// <summary>
        /// Lets PerformNetworkProfileCheck run once even while previous user details are in use.
        /// Each check that runs clears it.
        /// </summary>
        internal bool FirstCheck { get; set; }
        internal bool IsDiagnosticMode { get; private set; }
        /// <summary>
        /// Forced to false by every corporate load, so the FirstCheck gate in
        /// PerformNetworkProfileCheck only matters if something else sets it true afterwards.
        /// </summary>
        internal bool UsingPreviousUserDetails { get; set; }
        #endregion

        #region -  Methods  -

        #region -  Static CreateOnlyConfiguration  -
        /// <summary>
        /// Replaces any existing instance. Constructing it loads the action add-ins, so it must run
        /// before any static method that locks on onlyConfiguration.
        /// </summary>
        public static void CreateOnlyConfiguration()
        {
            onlyConfiguration = new Configuration();
        }
        #endregion

        #region -  Static DevActionAddInBinaryDirectories  -
        /// <summary>
        /// In dev mode, gets a list of directories that contain the action add-ins. Add-ins cannot exist
        /// in the same dir as the service binaries because MEF will load the services too, which 
        /// will cause performnace problems in the service and an accumulation of /NET object at the front-end.
        /// </summary>
        /// <returns></returns>
        public static IList<string> DevActionAddInBinaryDirectories()
        {
            // Starts from the executing assembly's folder and climbs three levels with
            // GetParentDirectoryName. It then lists the top-level folders matching Action* and
            // keeps each one's bin\Debug folder that exists. Any failure yields a partial or empty
            // list instead of an exception.
            IList<string> dirList = new List<string>();
            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); // /bin/debug in service
                path = Utilities.GetParentDirectoryName(path, 3); // Project dir 
                DirectoryInfo projectDir = new DirectoryInfo(path);
                try
                {
                    DirectoryInfo[] addInDirs = projectDir.GetDirectories("Action*", System.IO.SearchOption.TopDirectoryOnly);
                    foreach (var d in addInDirs)
                    {
                        // Each candidate is built as project path, a backslash, the entry from
                        // GetDirectories, then \bin\Debug.
                        var dir = path + @"\" + d + @"\bin\Debug";
                        // Action folders that have never been built have no bin\Debug and are
                        // skipped, so they add no catalog.
                        if (Directory.Exists(dir))
                        {
                            dirList.Add(dir);
                        }
                    }
                }
                catch
                {  //Do nothing
                }
            }
            catch (Exception) { }
            return dirList;
        }
        #endregion

        #region -  ExportConfiguration  -
        /// <summary>
        /// Builds an AlvaDex root node holding the corporate profiles, WiFi settings and
        /// application settings, all with help text. ADSerializer.CreateOutput turns it into the
        /// returned text for the given file name. Any exception is logged and an empty string is
        /// returned.
        /// </summary>
        public static string ExportConfiguration(string admxFileName)
        {
            string admx = "";
            lock (onlyConfiguration)
            {
                PsMetadata profilesCollection = null;
                try
                {
                    var cProfiles = onlyConfiguration.CorporateProfiles;
                    // Only CorporateProfiles are exported; user profiles and shadow actions never
                    // reach the output.
                    profilesCollection = onlyConfiguration.WriteProfilesCollectionToMetadata(cProfiles, true);
                    var wifiData = onlyConfiguration.SaveWiFiSettingsToMetadata(true);
                    var appData = onlyConfiguration.SaveApplicationSettingsToMetadata(true);
                    PsMetadata allCorpSettings = new PsMetadata("AlvaDex", "This node represents the collection of Application settings");
                    allCorpSettings.AddChild(profilesCollection);
                    allCorpSettings.AddChild(wifiData);
                    allCorpSettings.AddChild(appData);
                    var serializer = new ADSerializer();
                    admx = serializer.CreateOutput(allCorpSettings, admxFileName);
                }
                catch (System.Exception ex)
                {
                    Utilities.LogError("ERROR: trying to save profiles collection to registry.", ex.ToString());
                }
            }
            return admx;
        }
        #endregion

        #region -  Static GetAggregateCatalog  -

        /// <summary>
        /// Chooses where to load add-ins from by looking at the running assembly's folder. If that
        /// folder, lower-cased, ends with \bin\debug, for example ...\Service\bin\Debug, each
        /// Action* project output folder is added. Otherwise every .dll next to the service binary
        /// is added. A folder that fails to load is logged and skipped, and the other catalogs are
        /// still returned.
        /// </summary>
        public static AggregateCatalog GetAggregateCatalog()
        {
            AggregateCatalog catalog = new AggregateCatalog();
            string binDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string debug = @"\bin\debug";
            // ToLower makes the match case-insensitive, so bin\Debug and BIN\DEBUG both take the
            // development branch.
            if (binDir.ToLower().EndsWith(debug))
            {
                #region -  DEVELOPMENT CODE (Load add-ins from the project's Action* directories) ===============================================================================
                foreach (var dir in DevActionAddInBinaryDirectories())
                {
                    try
                    {
                        catalog.Catalogs.Add(new DirectoryCatalog(dir, "*.dll"));
                    }
                    catch (Exception)
                    {
                        Utilities.LogError(string.Format("Add-in loading error while adding directory catalogue for {0}.", dir));
                    }
                }
                #endregion - END OF DEVELOPMENT CODE ===============================================================================
            }
            else
            {
                try
                {
                    #region -  RELEASE CODE (Load add-ins from the service binary directory in Program Files)  ==========================================================

                    catalog.Catalogs.Add(new DirectoryCatalog(binDir, "*.dll"));

                    #endregion - END OF RELEASE CODE ==========================================================
                }
                catch (Exception)
                {
                    Utilities.LogError(string.Format("Add-in loading error while adding directory catalogue for {0}.", binDir));
                }
            }

            return catalog;
        }
        #endregion

        #region -  LoadUserProfiles  -
        /// <summary>
        /// Returns true only when a user metadata node exists for UserSid. It returns false when
        /// UserName or UserSid is empty or no registry data is found, and in those cases
        /// UserProfiles is left empty.
        /// </summary>
        public static bool LoadUserProfiles()
        {
            var rv = false;
            lock (onlyConfiguration)
            {
                // If the user has no stored profiles node, UserProfiles is left empty rather than
                // keeping its old contents.
                onlyConfiguration.UserProfiles.Clear();
                if (!Utilities.IsEmpty(onlyConfiguration.UserName) && !Utilities.IsEmpty(onlyConfiguration.UserSid))
                {
                    // The user's data is looked up by SID alone; UserName is only checked for
                    // being non-empty.
                    var userMetadata = RegistryConfigurationData.GetUserMetaDataFromRegistry(onlyConfiguration.UserSid);
                    if (userMetadata != null)
                    {
                        var profiles = userMetadata.GetChild("Profiles");
                        if (profiles != null)
                        {
                            // Replaces the list object. Disabled profiles and those with Ordinal
                            // -1 are dropped by GetProfilesFromProfilesMetadata.
                            onlyConfiguration.UserProfiles = onlyConfiguration.GetProfilesFromProfilesMetadata(profiles, true);
                        }
                        var userActionsForCorporateProfiles = userMetadata.GetChild("ActionsForCorporateProfiles"); // We have to save corporate profiles as users because in Lite mode, users can only create or replace actions for pre-existing corporate profiles
                        if (userActionsForCorporateProfiles != null)
                        {
                            // Grafts the stored user actions onto the current CorporateProfiles,
                            // so corporate profiles must already be loaded.
                            // RefreshConfigurationFromRegistry keeps that order.
                            onlyConfiguration.AddUserActionsToCorporateProfiles(userActionsForCorporateProfiles);
                        }
                        rv = true;
                        // In Lite mode the user's own ApplicationSettings node decides balloon
                        // notifications: a missing node means on, otherwise only "1" means on. The
                        // designer and preload options are forced off, and the exclusion list is
                        // rebuilt from an empty string.
                        if (Constants.LiteMode)
                        {
                            var app = userMetadata.GetChild("ApplicationSettings");
                            if (app == null)
                                Configuration.OnlyConfiguration.ShowBalloonNotifications = true;
                            else onlyConfiguration.ShowBalloonNotifications = (app["ShowBalloonNotifications"] == "1");
                            Configuration.OnlyConfiguration.EthernetExclusionsString = ""; // We really don't want user (Lite mode) to have access to Ethernet exclusions
                            Configuration.OnlyConfiguration.EnableShowDesigner = false;
                            Configuration.OnlyConfiguration.PreloadLastUserSettings = false;
                            Configuration.OnlyConfiguration.EthernetExclusionsByDescription =
                                CustomSetting.ListFromString(Configuration.OnlyConfiguration.EthernetExclusionsString);
                        }
                    }
                }
            }
            return rv;
        }
        #endregion

        #region -  SaveConfigurationToRegistry  -
        /// <summary>
        /// designMode true writes CorporateProfiles and then the WiFi settings with a null SID.
        /// designMode false writes the shadow actions and then UserProfiles under UserSid. With an
        /// empty UserSid nothing is written and true is returned; any exception returns false.
        /// </summary>
        public static bool SaveConfigurationToRegistry(bool designMode)
        {
            bool success = true;
            string sid = null;
            // The collection is picked before the lock is taken; the writes happen inside it.
            IList<Profile> profilesCollection = designMode ? 
                onlyConfiguration.CorporateProfiles : 
                onlyConfiguration.UserProfiles;
            lock (onlyConfiguration)
            {
                PsMetadata profilesMetadata = null;
                try
                {
                    if (!Utilities.IsEmpty(onlyConfiguration.UserSid))
                    {
                        // In design mode sid stays null, the same value this class passes for
                        // machine-wide data such as WiFi and local settings.
                        if (!designMode) sid = onlyConfiguration.UserSid;
                        profilesMetadata = onlyConfiguration.WriteProfilesCollectionToMetadata(profilesCollection, false);
                        // In user mode the shadow actions are written first. Both writes must
                        // succeed for the save to report success.
                        if (!designMode)
                        {
                            var shadows = onlyConfiguration.WriteShadowProfilesCollectionToMetadata();
                            success = RegistryConfigurationData.WriteMetadataToRegistry(sid, shadows);
                        }
                        // Example: the shadow write returns false and the profiles write returns
                        // true, giving false & true = false. In design mode success is still true
                        // before this line, so only the profiles write counts.
                        success &= RegistryConfigurationData.WriteMetadataToRegistry(sid, profilesMetadata);
                        if (designMode) 
                        {
                            // The WiFi node is written only after a successful profiles write. Its
                            // result replaces success.
                            if (success)
                            {
                                var wifiData = onlyConfiguration.SaveWiFiSettingsToMetadata();
                                success = RegistryConfigurationData.WriteMetadataToRegistry(sid, wifiData);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    success = false;
                    Utilities.LogError("ERROR: trying to save profiles collection to registry.", ex.ToString());
                }
            }
            return success;
        }
        #endregion

        #region -  CheckNetworkInterfaces  -
        /// <summary>
        /// Gets the Wifi interface names, adds any new ones to WifiInterfaceNames and refreshes the WifiDevices list
        /// </summary>
        public bool CheckNetworkInterfaces() 
        {
            bool rv = false;
            var netInterfaceNames = WiFiSwitcher.GetWlanInterfaceNames();
            foreach (var name in netInterfaceNames)
            {
                // IndexOf uses the string's default equality, which is case-sensitive. A name
                // differing only in case is therefore added as a new entry.
                if (WifiInterfaceNames.IndexOf(name) == -1)
                {
                    WifiInterfaceNames.Add(name);
                    rv = true;
                }
            }
            WifiDevices = PSNetFuncs.GetWifiDevices(WifiInterfaceNames);
            return rv;
        }
        #endregion

        #region -  CreateActionObject  -
        /// <summary>
        /// Uses loaded ActionModule factories in the service (online mode) or
        /// add-ins loaded from the /NET front-end when it connects to the service (offline mode)
        /// </summary>
        /// <param name="name">
        /// The action name.
        /// </param>
        /// <param name="metadata">
        /// The metadata.
        /// </param>
        /// <param name="profileGuid">
        /// The profile GUID.
        /// </param>
        /// <param name="actionGuid">
        /// The action GUID.
        /// </param>
        /// <returns>
        /// A PsAction object.
        /// </returns>
        public PsAction CreateActionObject(string name, PsMetadata metadata, string profileGuid, string actionGuid)
        {
            PsAction rv = null;
            if (actionFactories.ContainsKey(name))
            {
                rv = actionFactories[name].CreateAction(metadata, profileGuid, actionGuid);
            }
            return rv;
        }

        /// <summary>
        /// Uses loaded ActionModule factories in the service (online mode) or
        /// add-ins loaded from the /NET front-end when it connects to the service (offline mode)
        /// </summary>
        /// <param name="info">
        /// The info.
        /// </param>
        /// <returns>
        /// A PsAction object.
        /// </returns>
        public PsAction CreateActionObject(ActionInfo info)
        {
            string name = info.ActionName;
            PsAction rv = null;
            if (actionFactories.ContainsKey(name))
            {
                rv = actionFactories[name].CreateAction(info);
            }
            return rv;
        }

        #endregion

        #region -  CreateQueryObject  -
        /// <summary>
        /// Only the names of the factories added in CreateQueryFactories resolve; any other name
        /// returns null.
        /// </summary>
        public IQuery CreateQueryObject(string name, PsMetadata metadata)
        {
            IQuery rv = null;
            if (queryFactories.ContainsKey(name))
            {
                rv = queryFactories[name].CreateQuery(metadata);
            }
            return rv;
        }
        /// <summary>
        /// Same lookup keyed by info.QueryName, passing the whole info to the factory.
        /// </summary>
        public IQuery CreateQueryObject(QueryInfo info)
        {
            string name = info.QueryName;
            IQuery rv = null;

            if (queryFactories.ContainsKey(name))
            {
                rv = queryFactories[name].CreateQuery(info);
            }
            return rv;
        }
        #endregion // -  CreateQueryObject  -

        #endregion

        #region -  Internal methods  -

        #region -  Static LoadCorporateConfiguration  -
        /// <summary>
        /// With atStartUp true, WiFi, application and local settings are read as well; otherwise
        /// only AllowAdminMode and the profiles are reloaded. Returns whether any corporate
        /// metadata exists.
        /// </summary>
        internal static bool LoadCorporateConfiguration(bool atStartUp = false)
        {
            bool rv;
            lock (onlyConfiguration)
            {
                rv = onlyConfiguration.LoadCorporate(atStartUp);
            }
            return rv;
        }
        #endregion

        #region -  Static ProfileCheck  -
        /// <summary>
        /// Runs a network check and then returns a summary of ActiveProfile, whether or not it
        /// changed. It returns null if no profile has ever been activated.
        /// </summary>
        internal static ProfileSummaryInfo ProfileCheck(bool forceActions)
        {
            ProfileSummaryInfo rv;
            lock (onlyConfiguration)
            {
                rv = null;
                onlyConfiguration.PerformNetworkProfileCheck(forceActions);
                if (onlyConfiguration != null)
                {
                    if (onlyConfiguration.ActiveProfile != null)
                        rv = onlyConfiguration.ActiveProfile.ToSummaryInfo();
                }
            }
            return rv;
        }
        #endregion

        #region -  Static RefreshConfigurationFromRegistry  -
        /// <summary>
        /// Calls LoadCorporateConfiguration without atStartUp, so the WiFi and application settings
        /// already in memory are kept. The nested lock on the same object is reentrant and does not
        /// block.
        /// </summary>
        internal static bool RefreshConfigurationFromRegistry()
        {
            bool rv = false;
            lock (onlyConfiguration)
            {
                // Corporate profiles load first, so the user's actions are grafted onto the new
                // ones. Both loads always run. &= keeps true only if both found data, and the check
                // that follows forces actions for whatever profile now applies.
                rv = LoadCorporateConfiguration();
                rv &= LoadUserProfiles();
                onlyConfiguration.PerformNetworkProfileCheck(true);
            }
            return rv;
        }
        #endregion

        #region -  ChangeActiveProfileTo  -
        /// <summary>
        /// Actions run when there is no active profile, when the ID differs, or when forced.
        /// Example: the same ID with forceActions false does nothing and writes no log. Actions run
        /// before ActiveProfile is assigned, so if PerformActions throws, the old profile stays
        /// active.
        /// </summary>
        internal void ChangeActiveProfileTo(Profile newProfile, bool forceActions)
        {
            if (ActiveProfile == null ||
                (!newProfile.ID.Equals(ActiveProfile.ID)) ||
                forceActions)
            {
                newProfile.PerformActions();
                ActiveProfile = newProfile;
                Utilities.LogInformation(
                    string.Format(@"Profile changed to ""{0}"" (A {1} profile)."
                    , newProfile.ProfileName
                    , newProfile.IsUserProfile ? "user" : "corporate"));
            }
        } // ChangeActiveProfileTo
        #endregion

        #region -  GetAllProfiles  -
        /// <summary>
        /// Corporate profiles come first, sorted by Ordinal, then user profiles sorted by Ordinal.
        /// Each list is sorted on its own, so a user profile with Ordinal 1 still follows a
        /// corporate profile with Ordinal 5. Unlike GetProfileSummaryCollection, corporate profiles
        /// are included in Lite mode too.
        /// </summary>
        internal ProfileCollection GetAllProfiles()
        {
            ProfileCollection pc = new ProfileCollection();
            foreach (ProfileInfo p in
                 from p in CorporateProfiles orderby p.Ordinal select p.ToProfileInfo())
            {
                pc.Profiles.Add(p);
            }
            foreach (ProfileInfo p in
                from p in UserProfiles orderby p.Ordinal select p.ToProfileInfo())
            {
                pc.Profiles.Add(p);
            }
            return pc;
        }
        #endregion

        #region -  GetLocalSettings  -
        /// <summary>
        /// Gets the local (i.e. not shared with users) settings to transient fields in the 
        /// configuration.
        /// </summary>
        /// <returns>
        /// Settings object that is effectively a collection of dictionaries.
        /// </returns>
        internal Settings GetLocalSettings()
        {
            var app = new Dictionary<string, string>()
            {
                {"LastADMXExportPath", LastADMXExportPath}
            };

            Settings settings = new Settings();
            settings.AddDictionary(app, Settings.Collection.LocalSettings);
            return settings;
        }


        #endregion


        #region -  GetProfileSummaryCollection  -
        /// <summary>
        /// In Lite mode corporate profiles are left out. Any profile whose GetProfileSummaryInfo
        /// returns null is skipped. CurrentProfileId is set only when a profile is active.
        /// </summary>
        internal ProfileSummaryCollection GetProfileSummaryCollection()
        {
            ProfileSummaryCollection psc = new ProfileSummaryCollection();
            if (!Constants.LiteMode)
            {
                foreach (Profile p in from p in CorporateProfiles orderby p.Ordinal select p)
                {
                    var psi = p.GetProfileSummaryInfo();
                    if (psi != null)
                        psc.profiles.Add(psi);
                }
            }
            foreach (Profile p in from p in UserProfiles orderby p.Ordinal select p)
            {
                var psi = p.GetProfileSummaryInfo();
                if (psi != null)
                    psc.profiles.Add(psi);
            }
            if (ActiveProfile != null)
                psc.CurrentProfileId = ActiveProfile.ID;
            return psc;
        }

        #endregion

        #region -  GetSettings  -
        /// <summary>
        /// Gets the settings for the WiFi options as a dictionary in the settings
        /// in the collection.
        /// </summary>
        /// <returns>
        /// Returns the settings collection of dictionaries.
        /// </returns>
        internal Settings GetSettings()
        {
            var wifi = new Dictionary<string, string>()
            {
                {"WifiOption", ((int)WifiOption).ToString()},
                {"ManagedSsid", ManagedWifiSsid}
            };
            // Side effect: the text form of the exclusions is refreshed from the list before it is
            // sent.
            EthernetExclusionsString = CustomSetting.ListToString(EthernetExclusionsByDescription);
            var app = new Dictionary<string, string>()
            {
                {"EthernetExclusionsByDescription", EthernetExclusionsString},
                {"ShowBalloonNotifications", ShowBalloonNotifications ? "1" : "0"}, 
                {"EnableShowDesigner", EnableShowDesigner ? "1" : "0"},
                {"PreloadLastUserSettings", PreloadLastUserSettings ? "1" : "0"},
                {"UserExplanationText", UserExplanationText}, 
                {"CorporateExplanationText", CorporateExplanationText},
                {"UserLogoImageName", UserLogoImageName}, 
                {"CorporateLogoImageName", CorporateLogoImageName}
            };
            Settings settings = new Settings();
            settings.AddDictionary(wifi, Settings.Collection.WiFiSettings);
            settings.AddDictionary(app, Settings.Collection.ApplicationSettings);
            return settings;
        } 

        #endregion


        #region - SaveApplicationSettingsToMetadata  -

        /// <summary>
        /// Saves the application settings to metadata.
        /// </summary>
        internal PsMetadata SaveApplicationSettingsToMetadata(bool withHelp = false)
        {
            PsMetadata rv = null;
            try
            {
                PsMetadata s;
                if (withHelp)
                {
                    s = new PsMetadata("ApplicationSettings", SettingsHelp.GetHelpText(Settings.Collection.ApplicationSettings, ""));
                    s.HelpNameValuePairs["EnableShowDesigner"] = SettingsHelp.GetHelpText(Settings.Collection.ApplicationSettings, "EnableShowDesigner");
                    s.HelpNameValuePairs["ShowBalloonNotifications"] = SettingsHelp.GetHelpText(Settings.Collection.ApplicationSettings, "ShowBalloonNotifications");
                    s.HelpNameValuePairs["PreloadLastUserSettings"] = SettingsHelp.GetHelpText(Settings.Collection.ApplicationSettings, "PreloadLastUserSettings");
                    s.HelpNameValuePairs["EthernetExclusionsByDescription"] = SettingsHelp.GetHelpText(Settings.Collection.ApplicationSettings, "EthernetExclusionsByDescription");
                    s.HelpNameValuePairs["UserExplanationText"] = SettingsHelp.GetHelpText(Settings.Collection.ApplicationSettings, "UserExplanationText");
                    s.HelpNameValuePairs["CorporateExplanationText"] = SettingsHelp.GetHelpText(Settings.Collection.ApplicationSettings, "CorporateExplanationText");
                    s.HelpNameValuePairs["UserLogoImageName"] = SettingsHelp.GetHelpText(Settings.Collection.ApplicationSettings, "UserLogoImageName");
                }
                else
                {
                    s = new PsMetadata("ApplicationSettings", null);
                }
                s["EnableShowDesigner"] = EnableShowDesigner ? "1" : "0";
                s["ShowBalloonNotifications"] = ShowBalloonNotifications ? "1" : "0";
                s["PreloadLastUserSettings"] = PreloadLastUserSettings ? "1" : "0";
                // The exclusions are serialized straight from the list, so
                // EthernetExclusionsString is not consulted or updated here.
                s["EthernetExclusionsByDescription"] = CustomSetting.ListToString(EthernetExclusionsByDescription);
                s["UserExplanationText"] = UserExplanationText;
                s["CorporateExplanationText"] = CorporateExplanationText;
                s["CorporateLogoImageName"] = CorporateLogoImageName;
                s["UserLogoImageName"] = UserLogoImageName;
                rv = s;
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error serialising application settings to metadata", ex);
            }
            return rv;
        }

        #endregion


        #region -  SaveLocalSettingsToRegistry  -
        /// <summary>
        /// Writes only LastADMXExportPath, with a null SID. The result of the registry write is
        /// ignored.
        /// </summary>
        internal void SaveLocalSettingsToRegistry()
        {
            Settings settings = GetLocalSettings();
            PsMetadata local = settings.CollectionToPsMetadata(
                Settings.Collection.LocalSettings, false);
            RegistryConfigurationData.WriteMetadataToRegistry(null, local);
        }
        #endregion

        #region  - SaveLoggedInUserDetails -
        /// <summary>
        /// Stores SID, name and both directories in a LastLoggedInUser node with a null SID.
        /// Returns the write result, or false when an exception is logged.
        /// </summary>
        internal bool SaveLoggedInUserDetails()
        {
            bool rv = false;
            try
            {
                PsMetadata m = new PsMetadata("LastLoggedInUser", null);
                m["UserSid"] = UserSid;
                m["UserName"] = UserName;
                m["UserAppDir"] = UserAppDir;
                m["UserDir"] = UserDir;
                rv = SaveMetadataToRegistry(m);
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error saving logged-in user details to the registry", ex);
            }
            return rv;
        }
        #endregion

        #region -  SaveSettingsToRegistry  -
        /// <summary>
        /// WiFi settings are written only outside Lite mode, with a null SID. Application settings
        /// go under UserSid in Lite mode and under a null SID otherwise. Either write is skipped
        /// when its collection converts to null.
        /// </summary>
        internal void SaveSettingsToRegistry(Settings settings)
        {
            // Gets any exclusions and WiFi options from incoming settings and puts them in those fields on the config
            UpdateConfigurationFromSettingsCollection(settings); 

            PsMetadata wifiMetadata;
            if (!Constants.LiteMode)
            {
                wifiMetadata = settings.CollectionToPsMetadata(
                Settings.Collection.WiFiSettings, false);
                if (wifiMetadata != null)
                {
                    // The interface names come from this configuration, not from the incoming
                    // settings, joined by PSDelimiter in the same format LoadCorporate splits.
                    wifiMetadata["WifiInterfaceNames"] = Utilities.PackArrayIntoString(WifiInterfaceNames, Constants.PSDelimiter);
                    RegistryConfigurationData.WriteMetadataToRegistry(null, wifiMetadata);
                }
            }

            PsMetadata applicationMetadata = settings.CollectionToPsMetadata(
                Settings.Collection.ApplicationSettings, false);
            if (applicationMetadata != null)
            {
                // Expiry is taken from the field, so the incoming settings cannot change it.
                applicationMetadata["Expiry"] = ExpiryDateString;
                var sid = Constants.LiteMode ? UserSid : null;
                RegistryConfigurationData.WriteMetadataToRegistry(sid, applicationMetadata);
            }
        }
        #endregion

        #region -  SaveWiFiSettingsToMetadata  -
        /// <summary>
        /// Builds the WiFi node from the current fields. Example: interface names A and B become
        /// "A", the delimiter, then "B"; an empty list becomes "". Any exception is logged and null
        /// is returned.
        /// </summary>
        internal PsMetadata SaveWiFiSettingsToMetadata(bool withHelp = false)
        {
            PsMetadata rv = null;
            try
            {
                PsMetadata s;
                if (withHelp)
                {
                    s = new PsMetadata("WiFi", SettingsHelp.GetHelpText(Settings.Collection.WiFiSettings, ""));
                    s.HelpNameValuePairs["WifiOption"] = SettingsHelp.GetHelpText(Settings.Collection.WiFiSettings, "WifiOption");
                    s.HelpNameValuePairs["ManagedSsid"] = SettingsHelp.GetHelpText(Settings.Collection.WiFiSettings, "ManagedSsid");
                    s.HelpNameValuePairs["WifiInterfaceNames"] = SettingsHelp.GetHelpText(Settings.Collection.WiFiSettings, "WifiInterfaceNames");
                }
                else
                {
                    s = new PsMetadata("WiFi", null);
                }
                s["WifiOption"] = ((int)WifiOption).ToString();
                s["ManagedSsid"] = ManagedWifiSsid;
                string names = "";
                // first keeps the delimiter out of the front, so the delimiter count is one less
                // than the number of names.
                bool first = true;
                foreach (var name in WifiInterfaceNames)
                {
                    if (first) first = false;
                    else names += Constants.PSDelimiter;
                    names += name;
                }
                s["WifiInterfaceNames"] = names;
                rv = s;
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error serialising WiFi information to  metadata.", ex);
            }
            return rv;
        }
        #endregion

        #endregion

        #region -  Private methods  -

        #region -  CheckNetworkProfile  -
        /// <summary>
        /// Checks the network profile.
        /// </summary>
        /// <param name="activeConnections">
        /// The active connections.
        /// </param>
        /// <param name="forceActions">
        /// If true performs all the actions for the selected profile, even if it is the same
        /// as the last.
        /// </param>
        private static void CheckNetworkProfile(IList<PSConnection> activeConnections, bool forceActions)
        {
            bool applies;
            lock (onlyConfiguration)
            {
                applies = false;

                #region -  For profiles, evaluate in ascending order to find first that applies  -

                // THE FIRST PROFILE APPLICABLE prevents subsequent actions, even if another applies later.
                //  The check sequence makes sure user profile always has a lower priority than
                //  corporate profile 

                if (!Constants.LiteMode)
                {
                    foreach (Profile p in
                             from p in onlyConfiguration.CorporateProfiles where !p.IsDefaultProfile
                             orderby p.Ordinal select p)
                    {
                        if (p.Applies(activeConnections))
                        {
                            applies = true; // use this profile
                            onlyConfiguration.ChangeActiveProfileTo(p, forceActions);
                            break;
                        }
                    }
                }

                if (!applies)
                {
                    foreach (Profile p in
                             from p in onlyConfiguration.UserProfiles where !p.IsDefaultProfile
                             orderby p.Ordinal select p)
                    {
                        if (p.Applies(activeConnections))
                        {
                            applies = true; // use this profile
                            onlyConfiguration.ChangeActiveProfileTo(p, forceActions);
                            break;
                        }
                    }
                }
                #endregion
                #region -  Defaults  -
                if (!applies)
                {
                    // Default profiles come from the user list in Lite mode and from the corporate
                    // list otherwise. They are taken in list order, not by Ordinal.
                    var defaultsCollection = Constants.LiteMode ? onlyConfiguration.UserProfiles :
                        onlyConfiguration.CorporateProfiles;
                    foreach (Profile p in
                             from p in defaultsCollection
                             where p.IsDefaultProfile
                             select p)
                    {
                        if (p.Applies(activeConnections))
                        {
                            applies = true; // use this profile
                            onlyConfiguration.ChangeActiveProfileTo(p, forceActions);
                            break;
                        }
                    }
                } 
                #endregion
            }
        }
        #endregion

        #region - AddToActionFactoryCollection -
        private void AddToActionFactoryCollection(IActionFactory factory)
        {
            actionFactories[factory.ActionName] = factory;
        }
        #endregion

        #region - AddToQueryFactoryCollection -
        /// <summary>
        /// Uses the indexer, so a factory with a name already present, ignoring case, replaces the
        /// earlier one.
        /// </summary>
        private void AddToQueryFactoryCollection(IQueryFactory factory)
        {
            queryFactories[factory.QueryName] = factory;
        }
        #endregion

        #region - AddUserActionsToCorporateProfile -
        /// <summary>
        /// In Lite mode, we save corporate profiles in the basket of data retrieved at the 
        /// front-end so we don't really have to remember anything. In Admin mode we have to 
        /// keep distinct user profiles and corporate profiles.
        /// We keep the overrideActionIndex in the metadata though. If the user hasn't saved 
        /// his data and calls RegistryConfigurationData.RefreshRegistryData(), it will mean
        /// that any actions for corporate profiles added by hand by the user will disappear.
        /// So we save the data we are adding so the front-end can restore it.
        /// </summary>
        /// <param name="actions">
        /// The actions.
        /// </param>
        private void AddUserActionsToCorporateProfiles(PsMetadata actions)
        {
            RemoveUserActionsFromCorporateProfiles();
            if (actions != null)
            {
                Profile profile;
                foreach (KeyValuePair<string, PsMetadata> pair in actions.GetChildren())
                {
                    // The ID match uses string ==, which is ordinal and case-sensitive.
                    profile =
                    CorporateProfiles.FirstOrDefault(p => p.ID == pair.Key);
                    if (profile != null)
                    {
                        foreach (KeyValuePair<string, PsMetadata> item in pair.Value.GetChildren())
                        {
                            profile.AddActionFromMetadata(item.Key, item.Value);
                        }
                    }
                }
            }
        }
        #endregion

        #region - CreateQueryFactories  -

        /// <summary>
        /// These are the only query types CreateQueryObject can build.
        /// </summary>
        private void CreateQueryFactories()
        {
            AddToQueryFactoryCollection(new QueryFactories.QueryFactoryGatewayAddress());
            AddToQueryFactoryCollection(new QueryFactories.QueryFactoryDnsSuffix());
            AddToQueryFactoryCollection(new QueryFactorySsid());
            AddToQueryFactoryCollection(new QueryFactories.QueryFactoryIpAddress());
        } 
        #endregion

        #region - GetProfileByGuid  -

        /// <summary>
        /// The get profile by GUID.
        /// </summary>
        /// <param name="guid">
        /// The GUID.
        /// </param>
        /// <returns>
        /// A Profile.
        /// </returns>
        internal Profile GetProfileByGuid(string guid)
        {
            Profile profile = null;
            try
            {
                profile = CorporateProfiles.FirstOrDefault(p => p.ID == guid);
                if (profile == null)
                {
                    profile = UserProfiles.FirstOrDefault(p => p.ID == guid);
                }
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error in Configuration.GetProfileByGuid()", ex);
            }
            return profile;
        }
        #endregion

        #region GetProfilesFromProfilesMetadata  -
        /// <summary>
        /// Each child node becomes a Profile built from its key, its metadata and this
        /// configuration. Disabled profiles and those with Ordinal -1 are left out. Example: three
        /// children, one disabled, give a list of two.
        /// </summary>
        private List<Profile> GetProfilesFromProfilesMetadata(PsMetadata profiles, bool isUserProfile)
        {
            List<Profile> loadedProfiles = new List<Profile>();

            foreach (KeyValuePair<string, PsMetadata> pair in profiles.GetChildren())
            {
                Profile p = new Profile(pair.Key, pair.Value, this, isUserProfile);
                if (p.IsEnabled && p.Ordinal != -1) // Don't chuck in dud Profiles or *any* disabled profiles
                    loadedProfiles.Add(p);
            }
            return loadedProfiles;
        }
        #endregion

        #region - Initialize  -
        /// <summary>
        /// The dictionaries and lists are created first because CreateQueryFactories and
        /// LoadActionFactories fill them straight away.
        /// </summary>
        private void Initialize()
        {
            Configuration.WifiClient = new WlanClient();
            actionFactories = new Dictionary<string, IActionFactory>(StringComparer.OrdinalIgnoreCase);
            queryFactories = new Dictionary<string, IQueryFactory>(StringComparer.OrdinalIgnoreCase);
            CorporateProfiles = new List<Profile>();
            UserProfiles = new List<Profile>();
            CreateQueryFactories();
            LoadActionFactories();
        } 
        #endregion

        #region -  LoadActionFactories  -
        /// <summary>
        /// Builds a MEF container over the catalog from GetAggregateCatalog and composes this
        /// instance to fill importFactories. It then copies the allowed factories into
        /// actionFactories and logs each one, whether loaded or skipped.
        /// </summary>
        private void LoadActionFactories()
        {
            AggregateCatalog catalog = GetAggregateCatalog();
            CompositionContainer container = new CompositionContainer(catalog);
            try
            {
                // Composition fills importFactories. If composition fails, the error is logged and
                // importFactories stays null, so no add-in is registered.
                container.ComposeParts(this);
            }
            catch (CompositionException ex)
            {
                Utilities.LogError("Error loading factories", ex);
            }
            foreach (IActionFactory factory in importFactories ?? Enumerable.Empty<IActionFactory>())
            {
                // Outside Lite mode every imported factory is registered. In Lite mode only
                // factories whose ActionName appears in LiteActionNames are registered.
                if (!Constants.LiteMode || Constants.LiteActionNames.Contains(factory.ActionName))
                {
                    actionFactories[factory.ActionName] = factory;
                    Utilities.LogInformation(string.Format("Factory: {0} loaded into service.", factory.ActionName));
                }
                else
                    Utilities.LogInformation(string.Format("Factory: {0} not loaded into service (Lite mode).", factory.ActionName));
            }
        } 

        #endregion

        #region -  LoadCorporate  -
        /// <summary>
        /// CorporateProfiles is cleared before the registry is read. Missing corporate metadata
        /// therefore leaves the list empty and returns false, and a missing Profiles node leaves it
        /// empty but still returns true.
        /// </summary>
        private bool LoadCorporate(bool atStartUp)
        {
            PsMetadata corporateMetadata = null;

            CorporateProfiles.Clear();
            corporateMetadata = RegistryConfigurationData.GetCorporateMetaDataFromRegistry();
            if (corporateMetadata != null)
            {
                AllowAdminMode = corporateMetadata["AllowAdminMode"] == "1";
                if (atStartUp)
                {
                    // Every corporate load forces UsingPreviousUserDetails to false, in this
                    // branch and in the else branch below.
                    UsingPreviousUserDetails = false;
                    var wifi = corporateMetadata.GetChild("WiFi");
                    if (wifi != null)
                    {
                        int option = 0;
                        // Text that does not parse, or a number not defined in WifiOptions, leaves
                        // the previous WifiOption in place.
                        if (Int32.TryParse(wifi["WifiOption"], out option))
                        {
                            if (Enum.IsDefined(typeof(WifiOptions), option))
                            {
                                WifiOption = (WifiOptions)option;
                            }
                        }
                        ManagedWifiSsid = wifi["ManagedSsid"];
                        try
                        {
                            var names = wifi["WifiInterfaceNames"];
                            if (!Utilities.IsEmpty(names))
                            {
                                // Names are appended to whatever the list already holds.
                                foreach (var name in names.Split(Constants.PSDelimiter))
                                {
                                    WifiInterfaceNames.Add(name);
                                }
                            }
                        }
                        catch (Exception) { }
                    }

                    var app = corporateMetadata.GetChild("ApplicationSettings");
                    // With no ApplicationSettings node, built-in defaults are used: no exclusions,
                    // balloons and designer on, preload off, placeholder explanation texts and
                    // empty logo names. ExpiryDateString is not touched on this path.
                    if (app == null)
                    {
                        Configuration.OnlyConfiguration.EthernetExclusionsString = ""; // Default is none
                        ShowBalloonNotifications = true; // Default is yes
                        EnableShowDesigner = true; // Default 
                        PreloadLastUserSettings = false;
                        UserExplanationText = "Click here to add explanation text...";
                        CorporateExplanationText = "Click here to add explanation text...";
                        UserLogoImageName = CorporateLogoImageName = "";
                    }
                    else
                    {
                        Configuration.OnlyConfiguration.EthernetExclusionsString =
                            app["EthernetExclusionsByDescription"];
                        // Only the exact value "1" counts as true; a missing or other value gives
                        // false.
                        ShowBalloonNotifications = app["ShowBalloonNotifications"] == "1";
                        EnableShowDesigner = app["EnableShowDesigner"] == "1";
                        PreloadLastUserSettings = false;
                        UserExplanationText = app["UserExplanationText"];
                        CorporateExplanationText = app["CorporateExplanationText"];
                        CorporateLogoImageName = app["CorporateLogoImageName"];
                        UserLogoImageName = app["UserLogoImageName"];
                        ExpiryDateString = app["Expiry"];
                        UsingPreviousUserDetails &= PreloadLastUserSettings;
                    }
                    // The exclusion list is rebuilt from the string in both branches.
                    OnlyConfiguration.EthernetExclusionsByDescription = CustomSetting.ListFromString(Configuration.OnlyConfiguration.EthernetExclusionsString);

                    // LastADMXExportPath is read only from the LocalSettings child of the
                    // corporate node.
                    var local = corporateMetadata.GetChild("LocalSettings");
                    if (local != null)
                    {
                        LastADMXExportPath = local["LastADMXExportPath"];
                    }
                }
                else UsingPreviousUserDetails = false;

                var profiles = corporateMetadata.GetChild("Profiles");
                if (profiles != null)
                {
                    // TestLanConnection is cleared only when a Profiles node is present.
                    TestLanConnection = null;
                    CorporateProfiles = GetProfilesFromProfilesMetadata(profiles, false);
                }
            }
            return (corporateMetadata != null);
        }
        #endregion

        #region -  PerformNetworkProfileCheck  -
        /// <summary>
        /// Does nothing when UserSid is empty, or when previous user details are in use and
        /// FirstCheck is false. Otherwise it reads the up connections and runs CheckNetworkProfile.
        /// The id recorded before the read means a check overtaken by a newer one during
        /// GetUpConnectionInfo does not apply its result. FirstCheck is cleared either way.
        /// </summary>
        private void PerformNetworkProfileCheck(bool forceActions)
        {
            if (!Utilities.IsEmpty(Configuration.OnlyConfiguration.UserSid))
            {
                if (!UsingPreviousUserDetails || FirstCheck)
                {
                    var checkId = Guid.NewGuid().ToString();
                    LatestNetworkCheckId = checkId;
                    IList<PSConnection> connections = null;
                    if (LatestNetworkCheckId == checkId)
                    {
                        connections = PSConnection.GetUpConnectionInfo();
                        if (LatestNetworkCheckId == checkId)
                        {
                            CheckNetworkProfile(connections, forceActions);
                        }
                    }
                    FirstCheck = false;
                }
            }
        }
        #endregion

        #region -  RemoveUserActionsFromCorporateProfiles  -
        private void RemoveUserActionsFromCorporateProfiles()
        {
            // Works on the shared instance's CorporateProfiles, which is this object when called
            // through the singleton.
            foreach (Profile p in onlyConfiguration.CorporateProfiles)
            {
                p.RemoveUserActions();
            }
        }
        #endregion

        #region -  SaveMetadataToRegistry  -
        private bool SaveMetadataToRegistry(PsMetadata settingsCollection)
        {
            // A null SID is used, as for the other machine-wide writes in this class.
            return RegistryConfigurationData.WriteMetadataToRegistry(null, settingsCollection);
        }
        #endregion

        #region -  UpdateConfigurationFromSettingsCollection  -
        /// <summary>
        /// Copies the incoming settings into the fields. For WiFi, WifiOption and ManagedSsid are
        /// read only when the dictionary is non-empty. A missing key throws, and the error is
        /// logged inside the try; if WifiOption was already updated it keeps its new value. Missing
        /// application keys fall back to defaults: booleans "0", texts "".
        /// </summary>
        private void UpdateConfigurationFromSettingsCollection(Settings settings)
        {
            IDictionary<string, string> dict;
            try
            {
                dict = settings.GetDictionary(Settings.Collection.WiFiSettings);
                if (dict.Count > 0)
                {
                    // A number not defined in WifiOptions is ignored and the current option kept.
                    int option = 0;
                    if (Int32.TryParse(dict["WifiOption"], out option))
                    {
                        if (Enum.IsDefined(typeof(WifiOptions), option))
                        {
                            WifiOption = (WifiOptions)option;
                        }
                    }
                    ManagedWifiSsid = dict["ManagedSsid"];
                }

            }
            catch (Exception ex)
            {
                Utilities.LogError("Error parsing Wifi options returned from front-end.", ex);
            }

            // This part sits outside the try, so a failure here reaches the caller.
            var app = settings.GetDictionary(Settings.Collection.ApplicationSettings);
            if (app.Count > 0)
            {
                string exclusionString = Utilities.GetStringOrDefault(app, "EthernetExclusionsByDescription", null);
                // A missing key passes null to ListFromString.
                EthernetExclusionsByDescription = CustomSetting.ListFromString(exclusionString);
                ShowBalloonNotifications = Utilities.GetStringOrDefault(app, "ShowBalloonNotifications", "0") == "1";
                EnableShowDesigner = Utilities.GetStringOrDefault(app, "EnableShowDesigner", "0") == "1";
                PreloadLastUserSettings = Utilities.GetStringOrDefault(app, "PreloadLastUserSettings", "0") == "1";
                CorporateExplanationText = Utilities.GetStringOrDefault(app, "CorporateExplanationText", "");
                UserExplanationText = Utilities.GetStringOrDefault(app, "UserExplanationText", "");
                CorporateLogoImageName = Utilities.GetStringOrDefault(app, "CorporateLogoImageName", "");
                UserLogoImageName = Utilities.GetStringOrDefault(app, "UserLogoImageName", "");
            }

            var local = settings.GetDictionary(Settings.Collection.LocalSettings);
            if (local.Count > 0)
            {
                // TryGetValue sets its out value to null when the key is absent, so the ""
                // assigned just before is then replaced by null.
                LastADMXExportPath = "";
                local.TryGetValue("LastADMXExportPath", out LastADMXExportPath);
            }
        }
        #endregion

        #region -  WriteProfilesCollectionToMetadata  -
        /// <summary>
        /// Each profile becomes a child node through ToMetadata. withHelp adds help text to the
        /// root node and is passed on to every profile.
        /// </summary>
        private PsMetadata WriteProfilesCollectionToMetadata(IList<Profile> profileCollection, bool withHelp)
        {
            PsMetadata p;
            if (withHelp)
                p = new PsMetadata("Profiles", "This node represents the collection of Corporate Profiles.");
            else p = new PsMetadata("Profiles", null);
            foreach (Profile profile in profileCollection)
            {
                p.AddChild(profile.ToMetadata(withHelp));
            }
            return p;
        }
        #endregion

        #region -  WriteShadowProfilesCollectionToMetadata  -
        /// <summary>
        /// Builds the ActionsForCorporateProfiles node that LoadUserProfiles reads back. It holds
        /// one child per corporate profile, keyed by profile ID, holding that profile's user
        /// actions. Profiles with no user actions are left out, so the root may have no children.
        /// </summary>
        private PsMetadata WriteShadowProfilesCollectionToMetadata()
        {
            PsMetadata profileMetadata = new PsMetadata("ActionsForCorporateProfiles", null);
            PsMetadata a;
            foreach (Profile profile in CorporateProfiles)
            {
                // One wrapper node per profile, named after the profile ID, holds all of that
                // profile's user actions.
                a = new PsMetadata(profile.ID, null);
                foreach (PsAction action in profile.GetUserActions())
                {
                    a.AddChild(action.ToMetadata(false));
                }
                if (a.GetChildren().Count > 0)
                    profileMetadata.AddChild(a);
            }


            return profileMetadata;
        }
        #endregion

        #region -  RunActions  -
        /// <summary>
        /// Runs all actions in the specified profile info.
        /// </summary>
        /// <param name="profileInfo">
        /// The profile info.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        internal bool RunActions(ProfileInfo profileInfo)
        {
            bool rv = false;
            try
            {
                Profile profile = new Profile(profileInfo);
                if (profile != null)
                {
                    profile.PerformActions();
                    rv = true;
                }
            }
            catch (Exception)
            {
                rv = false;
            }
            return rv;
        }
        #endregion

        #region -  RunAction  -
        /// <summary>
        /// Runs the specified action.
        /// </summary>
        /// <param name="actionInfo">
        /// The action info.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        internal bool RunAction(ActionInfo actionInfo)
        {
            bool rv = false;
            try
            {
                PsAction action = OnlyConfiguration.CreateActionObject(actionInfo);
                if (action != null)
                {
                    action.PerformAction();
                    rv = true;
                }
            }
            catch (Exception)
            {
                rv = false;
            }
            return rv;
        }
        #endregion

        #endregion
    }
}
