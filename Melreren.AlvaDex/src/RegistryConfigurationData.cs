/*
 * Reads and writes the settings trees held in PsMetadata in three places: the current user's key
 * for the front end, each user's hive under HKEY_USERS by SID, and the machine policy key. Reads
 * walk a key recursively and return null when a key on the path is missing. Writes create missing
 * keys and pass every value through Regex.Escape, which Unescape reverses on read.
 * WriteMetadataToRegistry replaces a node's subtree, WriteLocalUserMetadata writes over it, and
 * WriteExpiryStringToRegistry sets one value. Failures are logged and become null or false, except
 * in the readers that have no try block.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace Melreren.AlvaDex
{
    /// <summary>
    /// Maps PsMetadata trees onto registry keys. Each node becomes a subkey named after the node,
    /// its name/value pairs become string values, and its children become nested subkeys. Corporate
    /// data sits under HKLM\Software\Policies\Melreren and user data under each user's
    /// Software\Melreren.
    /// </summary>
    public static class RegistryConfigurationData
    {
        public const string TempHiveName = "PSTemp";
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE. Followed by the Melreren and AlvaDex keys, it gives the
        /// corporate policy location.
        /// </summary>
        public const string MachineRegistryPath = @"Software\Policies";

        // Front-end reading
        public static PsMetadata GetLocalUserMetadata(string keyName)  // It won't have their UserInfo
        {
            // Returns null when any key on the path
            // HKCU\SOFTWARE\Melreren\AlvaDex\<keyName> is missing, or when reading throws.
            // The error is logged, not rethrown. The returned root node is named keyName.
            PsMetadata retVal = null;
            try
            {
                using (RegistryKey melrerenKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + Constants.MelrerenKeyName))
                {
                    if (melrerenKey != null)
                        using (RegistryKey appKey = melrerenKey.OpenSubKey(Constants.AppKeyName))
                            if (appKey != null)
                                using (RegistryKey usersProfilesKey = appKey.OpenSubKey(keyName))
                                    if (usersProfilesKey != null)
                                        retVal = GetMetadataFromRegistryKey(usersProfilesKey, keyName);
                }
            }
            catch (Exception e)
            {
                Utilities.LogError("Error in front-end diect reading of registry metadata.", e);
            }
            return retVal;
        }

        // Front-end writing
        public static bool WriteLocalUserMetadata(PsMetadata metadata)  // It won't have their UserInfo either
        {
            // CreateSubKey makes the Melreren and app keys if absent, so a first write from the
            // front end succeeds. The existing subtree is not deleted first, so values absent from
            // metadata stay in the registry. Any exception gives false.
            bool retVal = false;
            try
            {
                using (RegistryKey melrerenKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\" + Constants.MelrerenKeyName))
                    if (melrerenKey != null)
                        using (RegistryKey appKey = melrerenKey.CreateSubKey(Constants.AppKeyName))
                            retVal = WriteTreeTo(appKey, metadata);
            }
            catch (Exception e)
            {
                Utilities.LogError("Error writing user metatdata from front-end", e);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the AlvaDex tree from the machine policy key, or null when Melreren or AlvaDex
        /// is missing. Only a missing Melreren key is logged. There is no try block, so an
        /// exception from opening a key reaches the caller.
        /// </summary>
        public static PsMetadata GetCorporateMetaDataFromRegistry()
        {
            PsMetadata retVal = null;
            using (RegistryKey machineKey = Registry.LocalMachine.OpenSubKey(MachineRegistryPath + @"\" + Constants.MelrerenKeyName))
            {
                if (machineKey == null)
                    Utilities.LogError(string.Format("REGISTRY ERROR: Registry key \"{0}\" not found under \"LOCAL_MACHINE\\\" {1}\".", Constants.MelrerenKeyName, MachineRegistryPath));
                else
                    retVal = GetMetadataFromMelrerenKey(machineKey);
            }
            return retVal;
        }

        public static PsMetadata GetUserMetaDataFromRegistry(string sid)
        {
            PsMetadata retVal = null;
            // An empty SID returns null without logging. A SID whose hive is not loaded under
            // HKEY_USERS gives a null key, which is logged and also returns null.
            if (!Utilities.IsEmpty(sid))
                using (RegistryKey userKey = Registry.Users.OpenSubKey(sid))
                {
                    if (userKey == null)
                        Utilities.LogError(string.Format("REGISTRY ERROR: Key \"{0}\" not found under {1}.", sid, Registry.Users));
                    else
                        retVal = GetUserMetadataFromKey(userKey);
                }
            return retVal;
        }

        /// <summary>
        /// Returns an open key or null; any exception from OpenSubKey is swallowed and also gives
        /// null. The caller owns the returned key and must dispose it.
        /// </summary>
        public static RegistryKey GetUserRegistryKey(string sid)
        {
            RegistryKey registryKey = null;
            try
            {
                registryKey = Registry.Users.OpenSubKey(sid);
            }
            catch (Exception e)
            {
            }
            return registryKey;
        }

        private static PsMetadata GetUserMetadataFromKey(RegistryKey userKey)
        {
            // A missing Software key is logged as an error, but a missing Melreren key only as
            // information.
            PsMetadata retVal = null;

            using (RegistryKey softwareSubKey = userKey.OpenSubKey("Software"))
            {
                if (softwareSubKey == null)
                    Utilities.LogError(string.Format("REGISTRY ERROR: Key \"Software\" not found under {0}.", userKey));
                else
                    using (RegistryKey melrerenKey = softwareSubKey.OpenSubKey(Constants.MelrerenKeyName))
                    {
                        if (melrerenKey == null)
                            Utilities.LogInformation(string.Format("REGISTRY: Key {0} not found under {1}.", Constants.MelrerenKeyName, softwareSubKey));
                        else
                            retVal = GetMetadataFromMelrerenKey(melrerenKey);
                    }
            }
            return retVal;
        }

        public static bool WriteExpiryStringToRegistry(string ExpiryString)
        {
            // Writes under HKLM\Software\Policies\Melreren\AlvaDex\ApplicationSettings and
            // creates the keys as needed. Opening Policies for writing needs administrative
            // rights. Any failure is logged and returns false.
            bool retVal = false;
            try
            {
                RegistryKey machineKey;
                // The Policies key is opened for writing. If it can't be opened, the null key
                // makes CreateSubKey throw, and the outer catch returns false.
                machineKey = Registry.LocalMachine.OpenSubKey(RegistryConfigurationData.MachineRegistryPath, true);
                    using (RegistryKey melrerenKey = machineKey.CreateSubKey(Constants.MelrerenKeyName))
                    {
                        if (melrerenKey == null)
                            Utilities.LogError(string.Format(
                            "REGISTRY ERROR: Unable to create or open key {0} under {1} for writing.",
                            melrerenKey,
                            Registry.Users.ToString()));
                        else
                            using (RegistryKey appKey = melrerenKey.CreateSubKey(Constants.AppKeyName))
                            {
                                if (appKey == null)                               
                                    Utilities.LogError(string.Format(
                                    "REGISTRY ERROR: Unable to create or open key {0} under {1} for writing.",
                                    Constants.AppKeyName,
                                    melrerenKey.ToString()));
                                else
                                {
                                    RegistryKey settingsKey = null;
                                    // This inner catch logs a failure at the settings key without
                                    // the exception text, and retVal stays false.
                                    try
                                    {
                                        using (settingsKey = appKey.CreateSubKey(Constants.ApplicationSettingsKeyName))
                                        {
                                            if (settingsKey != null)
                                            {
                                                // Stored as a plain string, without the Regex.Escape
                                                // that WriteTreeTo applies, under the value name
                                                // Trial.ExpiryDateStringName.
                                                settingsKey.SetValue(Trial.ExpiryDateStringName, ExpiryString);
                                                retVal = true;
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Utilities.LogError("Error writing expiry date string to settings Key");
                                    }
                                }
                            }                            
                    }            
            }
            catch (Exception e)
            {
                Utilities.LogError("Registry saving error", e.ToString());
            }
            return retVal;

        }

        /// <summary>
        /// A null sid writes to the machine policy key, as OnStart does with the WiFi settings. A
        /// non-null sid writes into that user's hive under HKEY_USERS. Null metadata returns false
        /// without touching the registry.
        /// </summary>
        public static bool WriteMetadataToRegistry(string sid, PsMetadata metadata)
        {
            bool forUser = sid != null;
            bool retVal = false;
            try
            {
                if (metadata != null)
                {
                    RegistryKey softwareKey;
                    if (forUser)
                        using (RegistryKey hiveKey = Registry.Users.OpenSubKey(sid))
                            softwareKey = hiveKey.OpenSubKey("Software", true);
                    else
                        softwareKey = Registry.LocalMachine.OpenSubKey(MachineRegistryPath, true);
                    using (softwareKey)
                    using (RegistryKey melrerenKey = softwareKey.CreateSubKey(Constants.MelrerenKeyName))
                    {
                        if (melrerenKey == null)
                            Utilities.LogError(string.Format(
                            "REGISTRY ERROR: Unable to create or open key {0} under {1} for writing.",
                            melrerenKey,
                            Registry.Users.ToString()));
                        else
                            using (RegistryKey appKey = melrerenKey.CreateSubKey(Constants.AppKeyName))
                            {
                                if (appKey == null)
                                    Utilities.LogError(string.Format(
                                    "REGISTRY ERROR: Unable to create or open key {0} under {1} for writing.",
                                    Constants.AppKeyName,
                                    melrerenKey.ToString()));
                                else
                                {
                                    // Deleting the node's subtree first removes names and children
                                    // that metadata no longer holds, unlike
                                    // WriteLocalUserMetadata. Passing false means a missing
                                    // subtree raises no error.
                                    appKey.DeleteSubKeyTree(metadata.Name, false);

                                    retVal = WriteTreeTo(appKey, metadata);
                                }
                            }
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.LogError("Registry saving error", e.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Writes depth first: the node key, then its values, then each child through this same
        /// method. A null node, or one with an empty name, writes nothing and still counts as
        /// success. A failed value or child sets the result to false, but the remaining entries are
        /// still written.
        /// </summary>
        private static bool WriteTreeTo(RegistryKey regKey, PsMetadata metadata)
        {
            bool retVal = true;
            if (metadata != null && !Utilities.IsEmpty(metadata.Name))
            {
                RegistryKey nodeKey = null;
                using (nodeKey = regKey.CreateSubKey(metadata.Name))
                {
                    if (nodeKey == null)
                    {
                        retVal = false;
                        Utilities.LogError(string.Format(
                            "REGISTRY ERROR: Unable to create or open key {0} under {1} for writing.",
                            metadata.Name,
                            regKey.ToString()));
                    }
                    else
                    {
                        foreach (KeyValuePair<string, string> pair in metadata.GetNameValuePairs())
                        {
                            try
                            {
                                // Null values are skipped. Each value goes through Regex.Escape,
                                // so a space or backslash gets a backslash in front: "my net" is
                                // stored as "my\ net", and Unescape turns it back on read.
                                if (pair.Value != null)
                                    nodeKey.SetValue(pair.Key, Regex.Escape(pair.Value), RegistryValueKind.String);
                            }
                            catch (Exception e)
                            {
                                retVal = false;
                                Utilities.LogError(string.Format(
                                "REGISTRY ERROR: Unable to write name/value pair under {0} for writing.",
                                nodeKey.ToString()),
                                e);
                            }
                        }

                        foreach (KeyValuePair<string, PsMetadata> childPair in metadata.GetChildren())
                        {
                            // One failed child makes the whole result false.
                            retVal &= WriteTreeTo(nodeKey, childPair.Value);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the AlvaDex subtree as a tree whose root is named AlvaDex, or null when that key
        /// is absent.
        /// </summary>
        private static PsMetadata GetMetadataFromMelrerenKey(RegistryKey melrerenKey)
        {
            PsMetadata retVal = null;

            using (RegistryKey appKey = melrerenKey.OpenSubKey(Constants.AppKeyName))
                if (appKey != null)
                    retVal = GetMetadataFromRegistryKey(appKey, Constants.AppKeyName);

            return retVal;

        }

        /// <summary>
        /// Children are read before the node's own values, each through this same method, so the
        /// result mirrors the key tree to any depth. Each value is turned into text with ToString,
        /// so values that are not strings arrive in their string form before unescaping.
        /// </summary>
        private static PsMetadata GetMetadataFromRegistryKey(RegistryKey nodeKey, string nodeName)
        {
            PsMetadata retVal = new PsMetadata(nodeName);

            foreach (string subKeyName in nodeKey.GetSubKeyNames())
            {
                using (RegistryKey childKey = nodeKey.OpenSubKey(subKeyName))
                    retVal.AddChild(GetMetadataFromRegistryKey(childKey, subKeyName));
            }

            foreach (string name in nodeKey.GetValueNames())
            {
                string val = nodeKey.GetValue(name).ToString();
                retVal[name] = Unescape(val);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the raw text when Regex.Unescape throws. A hand-entered value ending in a single
        /// backslash, such as C:\, throws, so this keeps such values loadable.
        /// </summary>
        private static string Unescape(string escapedString)
        {
            string output = escapedString;
            try
            {
                output = Regex.Unescape(escapedString);
            }
            catch (Exception e)
            {
            }
            return output;
        }

    }

}
