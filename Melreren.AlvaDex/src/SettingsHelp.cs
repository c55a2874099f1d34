/*
 * Supplies the help text that CollectionToPsMetadata attaches to exported settings. A text is
 * keyed either by a collection's registry key name alone, for the collection node itself, or by
 * that name followed by a vertical bar and a value name, for one setting. A key with no entry
 * yields a generated placeholder sentence naming the collection and key.
 */
using System.Collections.Generic;

namespace Melreren.AlvaDex
{
    internal static class SettingsHelp
    {
        private const string defaultHelpText = "No settings help text for collection: {0} / key: {1}.";

        /// <summary>
        /// Example: (WiFiSettings, "ManagedSsid") builds "WiFi|ManagedSsid" and returns "The SSID
        /// to manage.". A null or empty key looks up the bare collection name, so (LocalSettings,
        /// null) finds no entry and returns "No settings help text for collection: LocalSettings /
        /// key: .".
        /// </summary>
        internal static string GetHelpText(Settings.Collection collection, string key)
        {
            if (key == null)
                key = "";
            string helpKey = Settings.registryKeys[collection];
            // The fallback is formatted before the bar and value name are appended, so it names
            // the collection and the key separately.
            string defaultVal = string.Format(defaultHelpText, helpKey, key);
            if (!Utilities.IsEmpty(key))
                helpKey += "|" + key;
            return Utilities.GetStringOrDefault(helpStrings, helpKey, defaultVal);
        }

        /// <summary>
        /// Keys are built from the same constants as the registry names, so a constant and its help
        /// text stay matched. Line breaks inside the texts are carriage returns only. The
        /// WifiOption text lists the accepted values "0" to "3" as strings, which matches how
        /// WriteTreeTo stores every value as a string.
        /// </summary>
        private static IDictionary<string, string> helpStrings = new Dictionary<string, string>() {
            {Constants.WiFiKeyName              ,  "This registry key houses the WiFi management settings" },
            {Constants.WiFiKeyName + "|" + Constants.WifiOptionName,       "This must be set to one of the following values:\r" +
                                                                            "\"0\" - Do not manage WiFi;\r" +
                                                                            "\"1\" - Enable/Disable WiFi interface;\r" +
                                                                            "\"2\" - Disconnect all/Reconnect the last known station if possible;\r" +
                                                                            "\"3\" - Disconnect/Connect station with specified SSID." },
            {Constants.WiFiKeyName + "|" + Constants.ManagedSsidName,      "The SSID to manage."},
            {Constants.WiFiKeyName + "|" + Constants.WifiInterfaceNamesName,  
                                                                           "Supported WiFi interfaces on this system. "+
                                                                           "This setting is updated on service start but can be pre-populated to avoid the following problem:\r" +
                                                                           "If, the first time the software is installed and the wireless interface is disabled, it will not be found.\r" +
                                                                           "This name/value pair is only relevant if the \"Disconnect All\" option is selected."
                                                                           },
            {Constants.ApplicationSettingsKeyName,  "This registry key houses the Application settings" },
            {Constants.ApplicationSettingsKeyName + "|" + Constants.EthernetExclusionsByDescriptionName, "List of the names of adapters that are not to be considered as LAN adapters for the purpose of managing WiFi."},
            {Constants.ApplicationSettingsKeyName + "|" + Constants.ShowBalloonNotificationsName,       "Show notification-area balloons when the network profile changes.\r"+
                                                                                                         "Set to \"1\" for true or \"0\" for false."},
            {Constants.ApplicationSettingsKeyName + "|" + Constants.EnableShowDesignerName,             "Allow users not in design mode to access the designer.\r"+
                                                                                                         "Set to \"1\" for true or \"0\" for false."},
            {Constants.ApplicationSettingsKeyName + "|" + Constants.PreloadLastUserSettingsName,        "Allow the service to manage profiles before the user has logged in. "+
                                                                                                         "If set, the service runs using the settings and managing the profiles of the last logged-in user.\r"+
                                                                                                         "Set to \"1\" for true or \"0\" for false."},
            {Constants.ApplicationSettingsKeyName + "|" + Constants.UserExplanationTextName,            "This provides an explanation of the user profiles collection"},
            {Constants.ApplicationSettingsKeyName + "|" + Constants.CorporateExplanationTextName,        "This provides an explanation of the corporate profiles collection"},
            {Constants.ApplicationSettingsKeyName + "|" + Constants.UserLogoImageNameName,               "The name of the logo image file for the user profiles collection page. To be used, the images must be present in the executable directory."},
            {Constants.ApplicationSettingsKeyName + "|" + Constants.CorporateLogoImageNameName,          "The name of the logo image file for the corporate profiles collection page. To be used, the images must be present in the executable directory."},
            
        };
    }
}
