/*
 * Holds the desktop client's single shared configuration and acts as its gateway to the back-end
 * WCF service. CreateOnlyConfig must run first: it builds the instance, reads the Windows identity
 * and logs in. After that, the static methods all work through OnlyConfig. Most service calls lock
 * that instance. Many of them, when a call fails, abort and drop the cached proxy so that the next
 * use of the service property opens a new one. GetProfilesFromService fills the user and corporate
 * view-model lists, fetches settings and builds the bound tree. SaveClientConfig reads the edited
 * tree back, numbers the profiles and sends profiles and settings to the service.
 */
using Melreren.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Windows.Data;
using Melreren.AlvaDexClient.PsService;
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;
using System.Windows;



namespace Melreren.AlvaDexClient
{
    /// <summary>
    /// Sealed singleton with a private constructor, so the one instance is whatever
    /// CreateOnlyConfig last assigned to onlyConfig.
    /// </summary>
    internal sealed class ClientConfig
    {
        const int waitBetweenTriesInMilliseconds = 1000;
        internal const int HeartbeatInterval = 3000;
        // String Properties
        public string LastExportPath { get; set; }

        //properties
        static ClientConfig onlyConfig { get; set; }

        public ProfilesCollectionViewModel CorporateRoot;
        public WifiViewModel WifiNode;
        internal ProfileInfo ActiveProfile;
        /// <summary>
        /// Set to the inverse of saveToRegistry on every SaveClientConfig call. While true,
        /// RefreshFromRegistryIfNecessary asks the service to reload from the registry.
        /// </summary>
        public bool RegistryOutOfStepWithConfiguration { get; set; }
        internal string CorporateExplanationText;
        internal string CorporateLogoImageName;
        /// <summary>
        /// Null until CreateOnlyConfig runs. Every lock on it before then throws
        /// ArgumentNullException, so the static members here all depend on that call coming first.
        /// </summary>
        internal static ClientConfig OnlyConfig //this is a singleton class.  
        {
            get
            {
                return onlyConfig;
            }
        }
        public LoginResult InitialLoginResult;
        /// <summary>
        /// Corporate profiles shown in the tree. The same list is what GetActiveViewModelList
        /// returns in design mode and what SaveClientConfig always sends.
        /// </summary>
        internal ObservableCollection<ProfileViewModel> CorporateProfileViewModels;

        internal static bool DesignMode { get; set; }
        internal bool EnableShowDesigner;
        internal IList<CustomSetting> EthernetExclusionsByDescription;
        private string LastKnownCurrentProfileGuid { get; set; }
        internal string ManagedSsid;
        internal bool PreloadLastUserSettings;
        internal bool ShowBalloonNotifications;
        internal ICollectionView TreeBindingObject;
        internal int TrialDaysRemaining;
        internal string UserExplanationText;
        internal string UserLogoImageName;
        /// <summary>
        /// Replaced with a fresh collection on each GetProfilesFromService call, so code holding
        /// the old instance stops seeing updates.
        /// </summary>
        internal ObservableCollection<ProfileViewModel> UserProfileViewModels;
        public ProfilesCollectionViewModel UserRoot;
        internal Melreren.AlvaDex.WiFiInfo WiFiInfo;
        /// <summary>
        /// Cached proxy shared by all calls. Failure handlers set it to null so the service
        /// property rebuilds it on next use.
        /// </summary>
        private WcfServiceClient _service;
        internal string CurrentProfileGuid { get; set; }
        internal UserInfo UserInfo { get; private set; }
        internal string UserSid { get; private set; }
        /// <summary>
        /// Lazily creates the proxy on first access and after any handler has cleared _service,
        /// then keeps returning the same instance.
        /// </summary>
        private WcfServiceClient service
        {
            get
            {
                if (_service == null) _service = new WcfServiceClient();
                if (_service == null)
                    Utilities.LogError("FRONT END ERROR: Unable to create proxy for service in Config.service.get");
                return _service;
            }
        }
        internal static bool AdminModeRequested;
        /// <summary>
        /// Refreshes WiFi, application and local settings from the service into the fields of this
        /// instance. It returns false and logs if any step throws. Fields assigned before the
        /// failing step keep their new values, and the rest keep their old ones.
        /// </summary>
        private bool GetSettingsCollection()
        {
            bool result = true;
            try
            {
                //Function to get the message from wcf service.
                Settings settings = onlyConfig.service.GetSettings(onlyConfig.UserInfo);
                // WiFiInfo is always replaced with a fresh object that defaults to
                // NoManagedWifi, so a null settings reply or an unparsable WifiOption still
                // leaves a usable WiFi node for GetProfilesFromService.
                onlyConfig.WiFiInfo = new WiFiInfo();
                onlyConfig.WiFiInfo.WifiOption = WifiOptions.NoManagedWifi;
                if (settings == null)
                {
                    // A null settings reply only blanks ManagedSsid. Flags, texts and logo names
                    // keep whatever they held before.
                    onlyConfig.ManagedSsid = "";
                }
                else
                {
                    var wifiSettings = settings.GetDictionary(Melreren.AlvaDex.Settings.Collection.WiFiSettings);
                    string sWifiOption = wifiSettings["WifiOption"];
                    int iWifiOption;
                    // The stored option is taken only when it is a number that names a defined
                    // WifiOptions member; "abc" or an undefined value keeps the
                    // NoManagedWifi default.
                    if (Int32.TryParse(sWifiOption, out iWifiOption) &&
                       Enum.IsDefined(typeof (WifiOptions), iWifiOption))
                    {
                        onlyConfig.WiFiInfo.WifiOption = (WifiOptions) iWifiOption;
                    }
                    // The SSID is copied as stored, even when the option fell back to
                    // NoManagedWifi.
                    onlyConfig.WiFiInfo.Ssid = wifiSettings["ManagedSsid"];
                    var applicationSettings = settings.GetDictionary(Melreren.AlvaDex.Settings.Collection.ApplicationSettings);
                    string ethernetExclusions =
                        Utilities.GetStringOrDefault(applicationSettings, "EthernetExclusionsByDescription", null);
                    // The stored string is passed through CustomSetting.ListFromString, with null
                    // standing in for a missing key.
                    EthernetExclusionsByDescription = CustomSetting.ListFromString(ethernetExclusions);
                    // The three flags are stored as text: only "1" means true, and a missing key
                    // defaults to "0", which gives false.
                    ShowBalloonNotifications = (Utilities.GetStringOrDefault(applicationSettings, "ShowBalloonNotifications", "0") == "1");
                    EnableShowDesigner = (Utilities.GetStringOrDefault(applicationSettings, "EnableShowDesigner", "0") == "1");
                    PreloadLastUserSettings =
                        (Utilities.GetStringOrDefault(applicationSettings, "PreloadLastUserSettings", "0") == "1");
                    CorporateExplanationText = Utilities.GetStringOrDefault(applicationSettings, "CorporateExplanationText", "");
                    UserExplanationText = Utilities.GetStringOrDefault(applicationSettings, "UserExplanationText", "");
                    CorporateLogoImageName = Utilities.GetStringOrDefault(applicationSettings, "CorporateLogoImageName", "");
                    UserLogoImageName = Utilities.GetStringOrDefault(applicationSettings, "UserLogoImageName", "");
                }
                // Local settings are fetched on every call, including when the main settings reply
                // was null.
                Settings localPrivateSettings = onlyConfig.service.GetLocalSettings(onlyConfig.UserInfo);
                var privateSettings = localPrivateSettings.GetDictionary(Melreren.AlvaDex.Settings.Collection.LocalSettings);
                string lastExportPath;
                // LastExportPath changes only when the key exists, so an absent key leaves the
                // previous path in place.
                if (privateSettings.TryGetValue("LastADMXExportPath", out lastExportPath))
                {
                    OnlyConfig.LastExportPath = lastExportPath;
                }
            }
            catch (Exception ex)
            {
                 // Swallowing here lets GetProfilesFromService carry on and build the tree from
                 // whatever WiFi and text values are set.
                 Utilities.LogError("FRONT END ERROR Trying to get system settings.", ex.ToString());
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Logs the current Windows user in to the service and returns its LoginResult, or null
        /// when the call throws. In trial mode it records the days left, using -1 to mark an
        /// expired trial so that SaveClientConfig refuses to save.
        /// </summary>
        private Melreren.AlvaDex.LoginResult LoginUserToBackEnd()
        {
            Melreren.AlvaDex.LoginResult result = null;
            try
            {
                result = service.UserLogin(UserInfo);
                if (Melreren.AlvaDex.Constants.TrialMode)
                {
                    if (!result.Successful &&
                        result.FailureReason == Melreren.AlvaDex.LoginResult.FailureReasons.TrialExpired)
                    {
                        Utilities.ShowErrorMessage("Trial period has expired. The service will not detect network events.");
                        // The -1 is checked by SaveClientConfig's TrialDaysRemaining < 0 test.
                        onlyConfig.TrialDaysRemaining = -1;
                    }
                    else
                    {
                        OnlyConfig.TrialDaysRemaining = result.TrialDaysToRun;
                    }
                }
            }
            catch (Exception ex)
            {
                // Abort sits in its own try so that a throwing Abort cannot escape, and the proxy
                // is dropped regardless.
                try
                {
                    if (_service != null)
                        _service.Abort();
                }
                catch (Exception)
                {
                }
                _service = null;
                // A null result here is normal when the service has not started yet; SetUp treats
                // null the same as a refused login.
                Utilities.LogError("Client unable to contact the service. It could simply be that service not yet started.}", ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns the service's answer, or false when the call throws. Errors are swallowed
        /// without logging.
        /// </summary>
        private bool LogoutUserFromBackend()
        {
            bool result = false;
            try
            {
                result = service.UserLogout();
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Order matters: UserInfo has to be built from the Windows identity before
        /// LoginUserToBackEnd sends it.
        /// </summary>
        private void SetUp()
        {
            GetUserDetailsFromWindows();
            var result = LoginUserToBackEnd();
            // Both a null result from a failed contact and a refused login count as not logged in.
            loggedInToService = result != null && result.Successful;
        }

        private bool loggedInToService = false;
        /// <summary>
        /// Builds UserInfo from the process's Windows identity: account name, SID string, roaming
        /// AppData folder and user profile folder.
        /// </summary>
        private void GetUserDetailsFromWindows()
        {
            WindowsIdentity id = WindowsIdentity.GetCurrent();
            string name = id.Name;
            string userSid = id.User.ToString();
            string appDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string userHomePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            UserInfo = new UserInfo(name, userSid, appDataFolderPath, userHomePath);
        }

        /// <summary>
        /// Design mode edits the corporate list, and normal mode edits the user's own list.
        /// </summary>
        public static ObservableCollection<Melreren.WPF.Controls.ProfileTreeControl.ProfileViewModel>
            GetActiveViewModelList()
        {
            return DesignMode ? onlyConfig.CorporateProfileViewModels : onlyConfig.UserProfileViewModels;
        }

        /// <summary>
        /// LoadFactories runs before anything else so that action UI factories exist before any
        /// view models are created. Both lists start empty rather than null, so later Clear and Add
        /// calls work before the first load.
        /// </summary>
        private ClientConfig()
        {
            ActionUIFactory.LoadFactories();
            CorporateProfileViewModels = new ObservableCollection<Melreren.WPF.Controls.ProfileTreeControl.ProfileViewModel>();
            UserProfileViewModels = new ObservableCollection<Melreren.WPF.Controls.ProfileTreeControl.ProfileViewModel>();
            ActiveProfile = null;
        }
        /// <summary>
        /// Asks the service to reload its configuration from the registry only when the last save
        /// skipped the registry. The flag is cleared even if the request fails, so a failed refresh
        /// is not retried.
        /// </summary>
        public static void RefreshFromRegistryIfNecessary()
        {
            lock (onlyConfig)
            {
                if (onlyConfig.RegistryOutOfStepWithConfiguration)
                {
                    try
                    {
                        OnlyConfig.service.RefreshConfigurationFromRegistry();
                    }
                    catch (Exception ex)
                    {
                        Utilities.LogError("Font-end error requesting refresh from registry", ex);
                    }
                    // Clearing inside the lock keeps a concurrent save from setting the flag
                    // between the check and the reset.
                    onlyConfig.RegistryOutOfStepWithConfiguration = false;
                }
            }
        }


        /// <summary>
        /// Numbers the non-default profiles 0, 1, 2… in list order. Default profiles are filtered
        /// out by the Where, so their Ordinal is not touched here. For example, [A, Default, B]
        /// gives A=0 and B=1.
        /// </summary>
        public static void UpdateOrdinals(IList<ProfileViewModel> profiles)
        {
            int ordinal;
            lock (onlyConfig)
            {
                ordinal = 0;
                foreach (var profile in profiles.Where(p => !p.IsDefaultProfile))
                {
                    if (!profile.IsDefaultProfile)
                    {
                        profile.Ordinal = ordinal++;
                    }
                    else
                    {
                        profile.Ordinal = 999;
                    }

                }
            }
        }


        /// <summary>
        /// Must be called once before any other static member. It replaces onlyConfig and then logs
        /// in through SetUp, so calling it again discards the previous state.
        /// </summary>
        internal static void CreateOnlyConfig()
        {
            onlyConfig = new ClientConfig();
            onlyConfig.SetUp();
        }

        /// <summary>
        /// Asks the service to evaluate which profile applies for this user. It returns null, after
        /// logging, when the call fails, and it does not drop the proxy.
        /// </summary>
        internal static Melreren.AlvaDex.ProfileSummaryInfo EvaluateProfile()
        {
            Melreren.AlvaDex.ProfileSummaryInfo retInfo = null;
            lock (onlyConfig)
            {
                try
                {
                    retInfo = onlyConfig.service.EvaluateProfile(onlyConfig.UserInfo);
                }
                catch (Exception ex)
                {
                    Utilities.LogError("Front end error in EvaluateProfile()", ex.ToString());
                }
            }
            return retInfo;
        }
        /// <summary>
        /// Returns the service's result string. On any exception it logs and returns a fixed error
        /// message instead of null. It takes no lock and keeps the cached proxy.
        /// </summary>
        internal static string ExportToAdmx(string admxFilename)
        {
            string result = null;
            try
            {
                result = OnlyConfig.service.ExportToAdmx(admxFilename);
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error exporting to Admx", ex);
                result = "Error in ADMX/L export.";
            }
            return result;
        }
        /// <summary>
        /// Returns the service's current profile ID, or null when the service can't be reached.
        /// Endpoint-not-found only drops the proxy silently, while other failures abort it and log.
        /// </summary>
        internal static string GetCurrentProfileGuidFromService()
        {
            string result = null;             //get the current profile
            lock (onlyConfig)
            {
                try
                {
                    result = onlyConfig.service.GetCurrentProfileGuid(onlyConfig.UserInfo);
                }
                catch (EndpointNotFoundException )
                {
                    //this is a normal thing to expect when the service is not running which is totally normal.
                    OnlyConfig._service = null;
                }
                catch (Exception ex)
                {
                    //There are some odd ball cases where this might happen.
                    try
                    {
                        // Abort releases the faulted channel before the reference is dropped, and
                        // any error from Abort itself is ignored.
                        if (OnlyConfig._service != null) OnlyConfig._service.Abort();
                    }
                    catch (Exception)
                    {
                        
                    }
                    OnlyConfig._service = null;
                    Utilities.LogError("FRONT END ERROR. Trying to get current profile.", ex.ToString());
                }
            }
            return result;
        }
        /// <summary>
        /// Like GetCurrentProfileGuidFromService, but it returns the full ProfileInfo and logs
        /// every failure, giving null.
        /// </summary>
        internal static Melreren.AlvaDex.ProfileInfo GetCurrentProfileInfoFromService()
        {
            //get the current profile
            Melreren.AlvaDex.ProfileInfo profileInfo;
            lock (OnlyConfig)
            {
                try
                {
                    profileInfo = OnlyConfig.service.GetCurrentProfileInfo(onlyConfig.UserInfo);
                }
                catch (Exception ex)
                {
                    //There are some odd ball cases where this might happen.
                    try
                    {
                        if (onlyConfig._service != null) onlyConfig._service.Abort();
                    }
                    catch (Exception)
                    {
                    }
                    onlyConfig._service = null;
                    Utilities.LogError("FRONT END ERROR. Trying to get current profile's info.", ex.ToString());
                    profileInfo = null;
                }
            }
            return profileInfo;
        }
        internal static Melreren.AlvaDex.ProfileInfo GetSpecifiedProfileInfoFromService(string profileGuid)
        {
            Melreren.AlvaDex.ProfileInfo profileInfo = null;
            lock (OnlyConfig)
            {
            }
            return profileInfo;
        }
        /// <summary>
        /// Any failure is logged and yields false, so admin mode is denied whenever the service
        /// cannot answer. The lock is taken inside the try, so a null onlyConfig also ends up as
        /// false.
        /// </summary>
        internal static bool AdminModeAllowed()
        {
            try
            {
                lock (onlyConfig)
                {
                    return onlyConfig._service.IsAdminModeAllowed(onlyConfig.UserInfo);
                }
            }
            catch (Exception ex)
            {
                //There are some odd ball cases where this might happen.
                Utilities.LogError("FRONT END ERROR. Trying to ge IsAdminAllowed from the service.", ex);
            }
            return false;
        }
        /// <summary>
        /// Same pattern as GetCurrentProfileInfoFromService, but for the lighter summary object. It
        /// returns null on failure.
        /// </summary>
        internal static Melreren.AlvaDex.ProfileSummaryInfo GetCurrentProfileSummaryInfoFromService()
        {
            //get the current profile
            Melreren.AlvaDex.ProfileSummaryInfo profileSummaryInfo;
            lock (OnlyConfig)
            {
                try
                {
                    profileSummaryInfo = OnlyConfig.service.GetCurrentProfileSummaryInfo(onlyConfig.UserInfo);
                }
                catch (Exception ex)
                {
                    //There are some odd ball cases where this might happen.
                    try
                    {
                        if (onlyConfig._service != null) onlyConfig._service.Abort();
                    }
                    catch (Exception)
                    {
                    }
                    onlyConfig._service = null;
                    Utilities.LogError("FRONT END ERROR. Trying to get current profile's summary info.", ex.ToString());
                    profileSummaryInfo = null;
                }
            }
            return profileSummaryInfo;
        }

        /// <summary>
        /// Converts the view model with ToActionInfo(0) and runs that single action for the user. A
        /// null conversion returns false without contacting the service.
        /// </summary>
        internal static bool RunAction(Melreren.WPF.Controls.ProfileTreeControl.ActionViewModel avm)
        {
            bool result = false;
            lock (onlyConfig)
            {
                try
                {
                    Melreren.AlvaDex.ActionInfo action = avm.ToActionInfo(0);
                    if (action != null) result = OnlyConfig.service.RunAction(action, onlyConfig.UserInfo);
                }
                catch (Exception ex)
                {
                    //There are some odd ball cases where this might happen.
                    try
                    {
                        if (onlyConfig._service != null) onlyConfig._service.Abort();
                    }
                    catch (Exception)
                    {
                        
                    }
                    onlyConfig._service = null;
                    Utilities.LogError("FRONT END ERROR. Trying to run the a specific action.", ex.ToString());
                }
            }
            return result;
        }
        /// <summary>
        /// Runs every action of the given profile through the service. It returns false on any
        /// failure, after aborting and dropping the proxy.
        /// </summary>
        internal static bool RunActions(Melreren.AlvaDex.ProfileInfo pi)
        {
            bool result = false;
            lock (onlyConfig)
            {
                try
                {
                    result = OnlyConfig.service.RunActions(pi, onlyConfig.UserInfo);
                }
                catch (Exception ex)
                {
                    //There are some odd ball cases where this might happen.
                    try
                    {
                        if (onlyConfig._service != null) onlyConfig._service.Abort();
                    }
                    catch (Exception)
                    {
                        
                    }
                    onlyConfig._service = null;
                    Utilities.LogError("FRONT END ERROR. Trying to run the actions for a profile.", ex.ToString());
                }
            }
            return result;
        }
        /// <summary>
        /// Rebuilds all tree state in this order: it loads profiles and splits them into the user
        /// and corporate lists, fetches settings, then creates the WiFi node and root nodes and
        /// wraps them in TreeBindingObject. The whole sequence runs under one lock so readers never
        /// see a half-built tree.
        /// </summary>
        internal static bool GetProfilesFromService()
        {
            // this gets all of the profile information - basically how its traditionally been done.
            bool result = true;
            lock (onlyConfig)
            {
                try
                {
                    Melreren.AlvaDex.ProfileCollection fullProfile = onlyConfig.service.GetProfileCollection(onlyConfig.UserInfo);

                    // The old user list is emptied before being replaced, while the corporate list
                    // is cleared and reused in place.
                    onlyConfig.UserProfileViewModels.Clear();
                    onlyConfig.CorporateProfileViewModels.Clear();
                    onlyConfig.UserProfileViewModels = new ObservableCollection<Melreren.WPF.Controls.ProfileTreeControl.ProfileViewModel>();
                    foreach (Melreren.AlvaDex.ProfileInfo profileInfo in fullProfile.Profiles)
                    {
                        // The third argument marks the current profile, so CurrentProfileGuid must
                        // be set before this call for the right node to show as current.
                        var pvm = new Melreren.WPF.Controls.ProfileTreeControl.ProfileViewModel(profileInfo, DesignMode,
                            profileInfo.ID == OnlyConfig.CurrentProfileGuid);
                        // IsUserProfile alone decides the list: everything else goes to corporate.
                        if (profileInfo.IsUserProfile) onlyConfig.UserProfileViewModels.Add(pvm);
                        else onlyConfig.CorporateProfileViewModels.Add(pvm);
                    }
                }
                catch (Exception ex)
                {
                    // Profile-load failures drop the proxy. The settings and tree step below still
                    // runs and gets a new proxy from the service property.
                    try
                    {
                        if (OnlyConfig._service != null) OnlyConfig._service.Abort();
                    }
                    catch (Exception)
                    {
                    }
                    OnlyConfig._service = null;
                    Utilities.LogError("FRONT END ERROR. Trying to get full profiles information. ", ex.ToString());
                    result = false;
                }
                try
                {
                    // Settings must be fetched before the nodes are built, because the WiFi node
                    // and both roots take their option, SSID, texts and logos from the fields it
                    // fills.
                    result = onlyConfig.GetSettingsCollection();
                    var root = new ObservableCollection<RootTreeNodeViewModel>();
                    // Lite mode shows only one profiles root, with no WiFi node and no corporate
                    // root.
                    if (!Constants.LiteMode)
                    {
                        onlyConfig.WifiNode = new WifiViewModel(onlyConfig.WiFiInfo.WifiOption, onlyConfig.WiFiInfo.Ssid, DesignMode);
                        // The WiFi node can be edited only in design mode.
                        onlyConfig.WifiNode.IsEnabled = DesignMode;
                        root.Add(onlyConfig.WifiNode);
                        root.Add(
                            onlyConfig.CorporateRoot = new ProfilesCollectionViewModel("Corporate Profiles",
                                                                            onlyConfig.CorporateProfileViewModels, true,
                                                                            DesignMode, false,
                                                                            onlyConfig.CorporateExplanationText,
                                                                            onlyConfig.CorporateLogoImageName));
                    }

                    // Lite mode renames the single root and uses the fixed explanation text with
                    // no logo.
                    string userName = Constants.LiteMode ? "Profiles" : "User Profiles";
                    string explanationText = Constants.LiteMode ?
                        Constants.LiteModeExplanationText : onlyConfig.UserExplanationText;
                    string imageName = Constants.LiteMode ? "" : onlyConfig.UserLogoImageName;

                    root.Add(
                        onlyConfig.UserRoot = new ProfilesCollectionViewModel(userName , onlyConfig.UserProfileViewModels,
                                                                             false,
                                                                             DesignMode, Constants.LiteMode,
                                                                             explanationText,
                                                                             imageName));
                    // The default view of the root collection is what the tree binds to.
                    onlyConfig.TreeBindingObject = CollectionViewSource.GetDefaultView(root);
                }
                catch (Exception ex)
                {
                    Utilities.LogError("FRONT END ERROR Trying to get system settings.", ex.ToString());
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches the skeleton profile summaries. It returns null on failure, after aborting and
        /// dropping the proxy. It takes no lock.
        /// </summary>
        internal static Melreren.AlvaDex.ProfileSummaryCollection GetProfilesSummaryCollection()
        {
            // this gets all of the profile information - basically how its traditionally been done.
            Melreren.AlvaDex.ProfileSummaryCollection profiles = null;
            try
            {
                profiles = OnlyConfig.service.GetProfileSummaryCollection(OnlyConfig.UserInfo);
            }
            catch (Exception ex)
            {
                try
                {
                    if (OnlyConfig._service != null) OnlyConfig._service.Abort();
                   }
                  catch (Exception)
                {
                        
                }
                OnlyConfig._service = null;
                Utilities.LogError("FRONT END ERROR. Trying to get skeleton profiles information.", ex.ToString());
            }
            return profiles;
        }

        /// <summary>
        /// Returns the first view model in collection whose ID equals guid, or null when none
        /// matches. The lookup runs under the shared lock.
        /// </summary>
        internal static ProfileViewModel
            GetProfileViewModelFromCollectionByGuid(IEnumerable<ProfileViewModel> collection, string guid)
        {
            Melreren.WPF.Controls.ProfileTreeControl.ProfileViewModel result = null;
            lock (onlyConfig)
            {
                result = onlyConfig.FindProfileViewModelByGuid(collection, guid);
            }
            return result;
        }

        /// <summary>
        /// Reloads settings under the shared lock. It does not rebuild the tree, so bound nodes
        /// keep their old values until GetProfilesFromService runs.
        /// </summary>
        internal static bool GetSettingsFromService()
        {
            bool result = true;
            lock (OnlyConfig)
            {
                result = OnlyConfig.GetSettingsCollection();
            }
            return result;
        }


        /// <summary>
        /// Result is discarded, and errors are already swallowed by LogoutUserFromBackend.
        /// </summary>
        internal static void LogOutFromService()
        {
            onlyConfig.LogoutUserFromBackend();
        }


        /// <summary>
        /// Sends the edited profiles, and in design or lite mode the settings too, back to the
        /// service. It returns true only if every request sent succeeded. An expired trial
        /// (TrialDaysRemaining below zero) blocks the save before any service call.
        /// </summary>
        internal static bool  SaveClientConfig(bool saveToRegistry, bool detectActiveProfile)
        {
            if (Constants.TrialMode && onlyConfig.TrialDaysRemaining < 0)
            {
                Utilities.ShowInformationMessage("Function disabled. Trial expired.");
                return false;
            }
            Melreren.AlvaDex.ProfileCollection sendCollection = new Melreren.AlvaDex.ProfileCollection();
            bool rv = false;
            lock (onlyConfig)
            {
                // A save that skips the registry leaves the registry behind, so the flag is raised
                // for RefreshFromRegistryIfNecessary.
                onlyConfig.RegistryOutOfStepWithConfiguration = !saveToRegistry;
                if (!Constants.LiteMode)
                {
                    // Outside lite mode, the WiFi node and both roots must already exist (built by
                    // GetProfilesFromService). Their edited values are copied back to the fields
                    // that CreateSettingsCollection reads.
                    onlyConfig.WiFiInfo = onlyConfig.WifiNode.ToWiFiInfo();
                    onlyConfig.CorporateExplanationText = onlyConfig.CorporateRoot.ExplanationText;
                    onlyConfig.UserExplanationText = onlyConfig.UserRoot.ExplanationText;
                    onlyConfig.CorporateLogoImageName = onlyConfig.CorporateRoot.LogoImageName;
                    onlyConfig.UserLogoImageName = onlyConfig.UserRoot.LogoImageName;
                }
                
                try
                {
                    AddProfilesToCollection(sendCollection, OnlyConfig.CorporateProfileViewModels);
                    // In design mode only corporate profiles are sent. Otherwise both lists go,
                    // with corporate first, and each list is numbered from 0 on its own.
                    if (!DesignMode) AddProfilesToCollection(sendCollection, OnlyConfig.UserProfileViewModels);
                    rv = OnlyConfig.service.SaveProfiles(sendCollection, DesignMode, saveToRegistry, detectActiveProfile, onlyConfig.UserInfo);
                    // Settings are sent only after the profile save succeeded, so a failed profile
                    // save never pushes settings.
                    if (DesignMode || Constants.LiteMode)
                    {
                        //then we need to send over the designer default settings
                        if (rv)
                        {
                            Settings settings = onlyConfig.CreateSettingsCollection();
                            // Locking the same object again is allowed because Monitor locks are
                            // reentrant on the owning thread.
                            lock (onlyConfig)
                            {
                                rv =
                                    onlyConfig.service.SaveSettings(settings,
                                                                    onlyConfig.UserInfo, saveToRegistry);
                            }
                        }
                    }
                    if (rv)
                    {
                        // The success message appears only for registry saves, and unregistered
                        // saves stay silent.
                        if (saveToRegistry)
                        {
                            Utilities.ShowInformationMessage("Settings saved successfully.");
                            
                        }                        
                    }
                }
                catch (Exception ex)
                {
                    // Any exception leaves rv at its last value and is only logged.
                    Utilities.LogError( "FRONT END ERROR. Trying to push the client user profiles information.", ex.ToString());
                }
            }
            return rv;
        }

        /// <summary>
        /// Converts each view model to a ProfileInfo and appends it in list order. Default profiles
        /// get 999, and the others count up from 0 in order. For example, [A, Default, B] gives
        /// A=0, Default=999, B=1.
        /// </summary>
        private static void AddProfilesToCollection(Melreren.AlvaDex.ProfileCollection sendCollection,
            ObservableCollection<ProfileViewModel> profileCollection)
        {
            int ordinal = 0;
            foreach (var pvm in profileCollection)
            {
                var profile = pvm.ToProfileInfo();
                if (profile.IsDefaultProfile)
                    profile.Ordinal = 999;// indicates default
                else
                    profile.Ordinal = ordinal++;
                sendCollection.Profiles.Add(profile);
            }
        }

        /// <summary>
        /// Asks the service to make profileId the user's current profile. It returns false on
        /// failure, after aborting and dropping the proxy.
        /// </summary>
        internal static bool SetProfile(string profileId)
        {
            bool result = false;
            //Only setting the current profile is the wcf service.
            lock (onlyConfig)
            {
                try
                {
                    result = onlyConfig.service.SetCurrentProfile(profileId, onlyConfig.UserInfo);
                }
                catch (Exception ex)
                {
                    //There are some odd ball cases where this might happen.
                    try
                    {
                        if (onlyConfig._service != null) OnlyConfig._service.Abort();
                    }
                    catch (Exception)
                    {
                        
                    }
                    OnlyConfig._service = null;
                    Utilities.LogError("FRONT END ERROR. Trying to set a profile.", ex.ToString());
                }
            }
            return result;
        }


        /// <summary>
        /// Expands and selects the node whose ID equals CurrentProfileGuid. Corporate profiles are
        /// searched first (not in lite mode), then user profiles. The roots must already be built,
        /// and nothing changes when no ID matches.
        /// </summary>
        internal void DisplayCurrentProfile()
        {
            //is there a current profile to show and should we show it?
            string profileGuid = CurrentProfileGuid;
            bool found = false;
            if (!Constants.LiteMode)
            {
                
                foreach (var pvm in CorporateProfileViewModels)
                {
                    if (pvm.ID == profileGuid)
                    {
                        CorporateRoot.IsExpanded = true;
                        HighlightProfile(pvm);
                        found = true;
                        break;
                    }
                }
            }
            // User profiles are searched only when no corporate match was found, so a matching
            // corporate node takes precedence.
            if (!found)
            {
                foreach (var pvm in UserProfileViewModels)
                {
                    if (pvm.ID == profileGuid)
                    {
                        UserRoot.IsExpanded = true;
                        HighlightProfile(pvm);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the settings sent to the service, using the same keys and "1"/"0" flag format
        /// that GetSettingsCollection reads back. Lite mode leaves out the WiFi dictionary and the
        /// corporate keys. It reads UserRoot and CorporateRoot directly, so the tree must exist.
        /// </summary>
        private Settings CreateSettingsCollection()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            Settings result = new Settings();
            if (!Constants.LiteMode)
            {
                values["WifiOption"] = ((int)WiFiInfo.WifiOption).ToString();
                values["ManagedSsid"] = WiFiInfo.Ssid;
                result.AddDictionary(values, Settings.Collection.WiFiSettings);
            }
            // A new dictionary is needed here because the WiFi one was handed to AddDictionary
            // above.
            values = new Dictionary<string, string>();
            values["EthernetExclusionsByDescription"] = CustomSetting.ListToString(EthernetExclusionsByDescription);
            values["ShowBalloonNotifications"] = ShowBalloonNotifications ? "1" : "0";
            values["EnableShowDesigner"] = EnableShowDesigner ? "1" : "0";
            values["PreloadLastUserSettings"] = PreloadLastUserSettings ? "1" : "0";
            values["UserExplanationText"] = UserRoot.ExplanationText;
            if (!Constants.LiteMode)
            {
                values["CorporateExplanationText"] = CorporateRoot.ExplanationText;
                values["CorporateLogoImageName"] = CorporateRoot.LogoImageName;
            }
            values["UserLogoImageName"] = UserRoot.LogoImageName;
            result.AddDictionary(values, Settings.Collection.ApplicationSettings);
            
            return result;
        }

        /// <summary>
        /// Searches the corporate list first, then the user list, and returns null when the GUID is
        /// in neither.
        /// </summary>
        private ProfileInfo FindProfileInfoByGuid(string activeProfileGuid)
        {
            ProfileInfo result = FindProfileInfoByGuid(CorporateProfileViewModels, activeProfileGuid);
            if (result == null) result = FindProfileInfoByGuid(UserProfileViewModels, activeProfileGuid);
            return result;
        }

        private ProfileInfo FindProfileInfoByGuid( ObservableCollection<ProfileViewModel> collection, string guid)
        {
            ProfileInfo result = null;
            ProfileViewModel pvm = FindProfileViewModelByGuid(collection, guid);
            if (pvm != null) result = pvm.ProfileInfo;
            return result;
        }
        /// <summary>
        /// Matches by exact string equality on ID, so GUIDs that differ only in case or format do
        /// not match.
        /// </summary>
        private ProfileViewModel FindProfileViewModelByGuid(IEnumerable<ProfileViewModel> collection, string guid)
        {
            return collection.FirstOrDefault(p => p.ID == guid);
        }

        /// <summary>
        /// Expanding the node as well as selecting it brings the profile's contents into view in
        /// the tree.
        /// </summary>
        private void HighlightProfile(ProfileViewModel pvm)
        {
            pvm.IsExpanded = true;
            pvm.IsSelected = true;
        }

    }
}
