/*
 * Holds the names that the service, the registry layer and the UI share: registry key and value
 * names, the prefixes of profile, query and action key names, window and help text, and two static
 * mode flags. Key and value names are looked up in the registry by their exact text, so each must
 * keep its spelling for stored settings to be found.
 */
namespace Melreren.AlvaDex
{
    public static class Constants
    {
        /// <summary>
        /// These are const, so their values are copied into other assemblies at build time, and
        /// those assemblies must be rebuilt after a change.
        /// </summary>
        public const bool IsDiagnosticMode = true;
        public const string WebsiteAddress = "http://www.netprofiles.example";
        public const string ForumAddress = "http://netprofiles.example/forums/forum/products/network-profile-manager/";
        public const string DonateAddress = "https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID";

        public const string ApplicationNameForErrorLog = "PSNetProfileManager";
        /// <summary>
        /// These form HKLM\Software\Policies\Melreren\AlvaDex and
        /// HKU\&lt;sid&gt;\Software\Melreren\AlvaDex. Renaming them leaves existing
        /// settings unread.
        /// </summary>
        public const string MelrerenKeyName = @"Melreren";
        public const string AppKeyName = @"AlvaDex";
        public const string ProfilesKeyName = @"Profiles";
        public const string ActionsForCorporateProfilesKeyName = @"ActionsForCorporateProfiles";
        public const string UserNameName = @"UserName";
        public const string UserSidName = @"UserSid";
        public const string UserAppDirName = @"UserAppDir";
        public const string UserDirName = @"UserDir";
        public const string LastLoggedInUserKeyName = @"LastLoggedInUser";
        /// <summary>
        /// WiFi, ApplicationSettings and LocalSettings also name the Settings collections when they
        /// become PsMetadata nodes, and they serve as the lookup keys in SettingsHelp.
        /// </summary>
        public const string WiFiKeyName = @"WiFi";
        public const string WifiOptionName = @"WifiOption";
        public const string ManagedSsidName = @"ManagedSsid";
        public const string WifiInterfaceNamesName = @"WifiInterfaceNames";
        public const string ApplicationSettingsKeyName = @"ApplicationSettings";
        public const string testLanConnectionKeyName = @"TestLanConnection";
        public const string EthernetExclusionsByDescriptionName = @"EthernetExclusionsByDescription";
        public const string ShowBalloonNotificationsName = @"ShowBalloonNotifications";
        public const string EnableShowDesignerName = @"EnableShowDesigner";
        public const string PreloadLastUserSettingsName = @"PreloadLastUserSettings";
        public const string CorporateExplanationTextName = @"CorporateExplanationText";
        public const string UserExplanationTextName = @"UserExplanationText";
        public const string UserLogoImageNameName = @"UserLogoImageName";
        public const string CorporateLogoImageNameName = @"CorporateLogoImageName";
        public const string AllowAdminModeName = @"AllowAdminMode";
        public const char PSDelimiter = '\uFF00';
        public const string LocalSettingsKeyName = @"LocalSettings";
        public const string LastADMXExportPath = @"LastADMXExportPath";
        
        /// <summary>
        /// Key names of profiles, queries and actions begin with these prefixes, as each entry in
        /// LiteActionNames does with ACTION.
        /// </summary>
        public const string ProfileKeynamePrefix = @"PROFILE.";
        public const string QueryKeynamePrefix = @"QUERY.";
        public const string ActionKeynamePrefix = @"ACTION.";

        public const string FormCaption = @"Melreren Network Profile Manager";

        /// <summary>
        /// Leading text of a Win32Exception's string form, kept as a constant for matching
        /// exception text.
        /// </summary>
        public const string WiFiPoweredDownMessage = @"System.ComponentModel.Win32Exception (0x80004005)";

        internal const string BaseADMXFileName = "Melreren_Root";
        
        /// <summary>
        /// Help text for the nodes of an exported policy template, whose base file name is
        /// BaseADMXFileName.
        /// </summary>
        public const string ADMelrerenHelp = @"This node represents the Melreren applications registry settings.";
        public const string ADAppHelp = @"This node represents the set of policies for Melreren Network Profile Manager. It is important to follow the help advice against each node when setting the values.";
        public const string ADProfilesHelp = @"This node represents the collection of Corporate Profiles.";
        public const string ADAppSettingsHelp = @"This node represents the collection of Application settings";
        public const string ADWifiSettingsHelp = @"This node represents the collection of Wifi Management settings";



        public const string LiteModeExplanationText = @"Profiles allow you to associate a particular network connection with a set of actions.";


        /// <summary>
        /// Action key names offered in lite mode.
        /// </summary>
        public static string[] LiteActionNames = { "ACTION.FirefoxSettings", "ACTION.ProxySettings" };
        /// <summary>
        /// Name given to the default profile that LogInUser adds in lite mode.
        /// UnknownNetworkExplanationText describes that profile.
        /// </summary>
        public const string DefaultProfileName = @"Unknown Network";
        public const string UnknownNetworkExplanationText = @"This is the profile that the system uses if none of the other profiles match the network state. You can not delete this profile nor add conditions to it, but you can add actions.";

        /// <summary>
        /// Mutable static flags, unlike the constants above. OnStart reads LiteMode to skip
        /// corporate settings and trial checks, and LogInUser reads it to add a default profile.
        /// </summary>
        public static bool LiteMode = false;
        public static bool TrialMode = true;

    }
}
