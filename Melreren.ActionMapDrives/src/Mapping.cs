/*
 * Represents one drive mapping, which pairs a share path with a drive letter plus two flags, and
 * carries it through both stored forms and onto the machine. In the flat ActionInfo form, every
 * field is stored under its ordinal followed by a field name, such as "3DriveName", and
 * CreateMappingsList parses those keys back into a list sorted by ordinal. In the metadata form,
 * the ordinal is the node name. PerformAction asks WMI which share a letter is mapped to, then
 * maps, remaps or leaves it, uses NetworkDrive to do the work and shows errors as messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Melreren.AlvaDex;

namespace Melreren.ActionMapDrives
{
    public class Mapping
    {
        // These values are required for bounding the directory to a drive letter.
        public int Ordinal { get; set; }
        public string ShareName { get; set; }
        public string DriveName { get; set; }

        // These value are default to true and should not need to be changed.
        public bool ReplaceExistingMapping { get; set; }

        // These values are optional.
        public bool PromptForCredentials { get; set; }

        /// <summary>
        /// Prefixing each key with the ordinal keeps mappings with different ordinals apart, but
        /// two mappings with the same ordinal overwrite each other; booleans are stored as "1" or
        /// "0".
        /// </summary>
        public void UpdateActionInfo(ActionInfo actionInfo)
        {
            actionInfo[Ordinal.ToString() + ShareNameKeyName] = ShareName;
            actionInfo[Ordinal.ToString() + DriveNameKeyName] = DriveName;
            actionInfo[Ordinal.ToString() + PromptForCredentialsKeyName] = PromptForCredentials ? one : zero;
            actionInfo[Ordinal.ToString() + ReplaceExistingMappingKeyName] = ReplaceExistingMapping ? one : zero;

        }

        /// <summary>
        /// Keys already in actionInfo that no mapping rewrites are left in place.
        /// </summary>
        public static void UpdateInfoFromMappingCollection(ActionInfo actionInfo, IEnumerable<Mapping> mappingsCollection)
        {
            foreach (Mapping m in mappingsCollection)
            {
                m.UpdateActionInfo(actionInfo);
            }
        }

        // These value are required for bounding the directory to a drive letter.
        public const string ShareNameKeyName = "ShareName";
        public const string DriveNameKeyName = "DriveName";

        public const string PromptForCredentialsKeyName = "PromptForCredentials";
        public const string ReplaceExistingMappingKeyName = "ReplaceExistingMapping";

        // Help strings
        const string ShareNameHelp = "This value should be set to the share name to be mapped, as understood by Windows.";
        const string DriveNameHelp = "The target drive name (e.g. \"H:\" of the mapping.";
        const string OrdinalHelp = "The order in which the mappings are displayed and made is controlled by this value. It must be a string representation of an integer.";
        const string PromptForCredentialsHelp = "Set to \"1\" to prompt for credentials, or \"0\" otherwise";
        const string ReplaceExistingMappingHelp = "Set to \"1\" to replace existing mappings, or \"0\" otherwise";

        /// <summary>
        /// Finds the first run of digits in a key and the non-digits after it: "10DriveName" gives
        /// ordinal "10" and type "DriveName", while "MappingsName" has no digits and does not
        /// match.
        /// </summary>
        static public Regex groupNumberRegex = new Regex(@"(?'ordinal'\d+)(?'type'\D*)");

        /// <summary>
        /// CreateMappingsList keeps these defaults for any field whose key is absent, so a missing
        /// ReplaceExistingMapping key there means true.
        /// </summary>
        public Mapping()
        {
            Ordinal = 0;
            ShareName = "";
            DriveName = "";
            ReplaceExistingMapping = true;
            PromptForCredentials = false;
        }

        public Mapping(PsMetadata metadata)
            : this()
        {
            PopulateFromMetadata(metadata);
        }

        private void PopulateFromMetadata(PsMetadata metadata)
        {
            int ordinal = 0;
            // A node name that is not an integer leaves Ordinal at 0, since TryParse outputs 0 on
            // failure.
            int.TryParse(metadata.Name, out ordinal);
            Ordinal = ordinal;
            ShareName = metadata[ShareNameKeyName];
            DriveName = metadata[DriveNameKeyName];
            // Unlike CreateMappingsList, a missing value or any value other than "1" here sets the
            // flag to false, overriding the constructor's default of true.
            ReplaceExistingMapping = metadata[ReplaceExistingMappingKeyName] == one;
            PromptForCredentials = metadata[PromptForCredentialsKeyName] == one;
        }

        public const string one = "1";
        public const string zero = "0";

        public static IList<Mapping> CreateMappingsList(ActionInfo info)
        {
            IList<Mapping> mappings = new List<Mapping>();
            Mapping setting = null;
            int currentOrdinal = -1;
            // Keys are sorted as strings, which keeps all keys of one ordinal together, so a new
            // Mapping starts whenever the ordinal changes. The list is then sorted by its numeric
            // ordinal, so "2" comes before "10".
            foreach (var item in info._SettingsCollection.ToDictionary().OrderBy(p => p.Key))
            {
                Match m = groupNumberRegex.Match(item.Key);
                // Keys without any digit produce an empty ordinal group and are skipped.
                if (m != null && m.Groups["ordinal"].ToString().Length != 0)
                {
                    int ordinal = -1;
                    // A digit run too large for int, such as "99999999999ShareName", fails to
                    // parse, and the key is skipped.
                    if (int.TryParse(m.Groups["ordinal"].ToString(), out ordinal))
                    {
                        // A key with an unknown type suffix still starts a new mapping when its
                        // ordinal is new, and that mapping keeps its default fields.
                        if (ordinal != currentOrdinal)  // we have a new setting
                        {
                            currentOrdinal = ordinal;
                            setting = new Mapping();
                            setting.Ordinal = ordinal;
                            mappings.Add(setting);
                        }
                        switch (m.Groups["type"].ToString())
                        {
                            case ShareNameKeyName:
                                setting.ShareName = item.Value;
                                break;
                            case DriveNameKeyName:
                                setting.DriveName = item.Value;
                                break;
                            case PromptForCredentialsKeyName:
                                setting.PromptForCredentials = item.Value == one;
                                break;
                            case ReplaceExistingMappingKeyName:
                                setting.ReplaceExistingMapping = item.Value == one;
                                break;
                        }
                    }
                }
            }
            return mappings.OrderBy(m => m.Ordinal).ToList();
        }

        public static IList<string> RegistryValueKinds =
            new ReadOnlyCollection<String>(
                "String,Binary,Integer".Split(new char[] { ',' })
                .ToList()
                );

        /// <summary>
        /// Unmapping is retried at most 30 times, one second apart, so a lingering old mapping is
        /// waited on for about 30 seconds before MapDrive gives up.
        /// </summary>
        const int DelayBetweenUnmappingTries = 1000;
        const int MaxNumberOfUnmappingTries = 30;

        /// <summary>
        /// There are three cases. A free letter is mapped. A letter mapped to another share is
        /// unmapped, then mapped, when ReplaceExistingMapping is set, and otherwise left alone. A
        /// letter already mapped to ShareName is left alone. The
        /// comparison is exact and case-sensitive. Always returns true; failures are shown as a
        /// message.
        /// </summary>
        public bool PerformAction()
        {
            try
            {
                // The result is empty when no logical disk has this DeviceID, when the disk has no
                // provider name, or when the WMI query fails, and each of these cases is treated
                // as a free letter.
                string mappedDrive = GetDriveMapping(DriveName);

                if (Utilities.IsEmpty(mappedDrive))
                {
                    NetworkDrive networkDrive = new NetworkDrive();
                    SetNetworkDriveProperties(networkDrive);
                    MapDrive(networkDrive, false);
                }
                else if (!mappedDrive.Equals(ShareName) && ReplaceExistingMapping)
                {
                    NetworkDrive networkDrive = new NetworkDrive();
                    SetNetworkDriveProperties(networkDrive);
                    // Passing true makes MapDrive remove the old mapping before it maps the new
                    // share.
                    MapDrive(networkDrive, true);
                }
                // The assumption here is either the drive is mapped to the UNC already, or it is not mapped at all. If it's mapped, there is nothing to do.
            }
            catch (Exception e)
            {
                // Only errors raised outside MapDrive reach this handler, because MapDrive reports
                // its own errors.
                Utilities.ShowErrorMessage("Cannot map drive! - " + e.Message);
            }
            return true;
        }

        private void SetNetworkDriveProperties(NetworkDrive networkDrive)
        {
            // Persistent and SaveCredentials are set to false for every mapping. Force starts as
            // ReplaceExistingMapping, but MapDrive overwrites it.
            networkDrive.Force = ReplaceExistingMapping;
            networkDrive.Persistent = false;
            networkDrive.LocalDrive = DriveName;
            networkDrive.PromptForCredentials = PromptForCredentials;
            networkDrive.ShareName = ShareName;
            networkDrive.SaveCredentials = false;
        }

        //This method should be run only if the ShareName needs to be updated on the network.
        private void MapDrive(NetworkDrive networkDrive, bool deleteMapping)
        {
            try
            {
                if (deleteMapping)
                {
                    // Force is set only while unmapping and is reset to false before the new
                    // mapping is made.
                    networkDrive.Force = true;
                    int tries = 0;
                    // IsMapped queries WMI again on each pass, so the loop ends as soon as the old
                    // mapping disappears.
                    while (IsMapped(networkDrive.LocalDrive) && tries < MaxNumberOfUnmappingTries)
                    {
                        networkDrive.UnMapDrive();
                        System.Threading.Thread.Sleep(DelayBetweenUnmappingTries);
                        tries += 1;
                    }
                    // The exception lands in this method's own catch, which shows the timeout as
                    // an error message naming the drive.
                    if (tries == MaxNumberOfUnmappingTries && IsMapped(networkDrive.LocalDrive))
                    {
                        throw new Exception("Drive mapping timed out waiting for previous mapping to be removed.");
                    }
                }
                networkDrive.Force = false;
                networkDrive.MapDrive();
            }
            catch (Exception e)
            {
                Utilities.ShowErrorMessage(string.Format("Cannot map drive {0}. {1} ", DriveName, e.Message));
            }
        }

        private static bool DriveMappedTo(string drive, string unc)
        {
            // The comparison against the provider name is exact and case-sensitive, and a letter
            // with no mapping yields an empty string.
            return GetDriveMapping(drive).Equals(unc);
        }

        private static bool IsMapped(string drive)
        {
            return !Utilities.IsEmpty(GetDriveMapping(drive));
        }

        /// <summary>
        /// Scans every logical disk through WMI and returns the ProviderName of the disk whose
        /// DeviceID equals drive exactly, such as "H:" (not "h:" or "H:\"). Otherwise it returns an
        /// empty string.
        /// </summary>
        private static string GetDriveMapping(string drive)
        {
            string result = "";
            try
            {
                using (ManagementObjectSearcher driveSearcher = new ManagementObjectSearcher("root\\CIMV2",
                   "SELECT * FROM Win32_LogicalDisk"))
                using (ManagementObjectCollection disks = driveSearcher.Get())
                {
                    foreach (ManagementObject queryObj in disks)
                    using (queryObj)
                    {
                        if (queryObj["DeviceID"].ToString().Equals(drive))
                        {
                            var providerName = queryObj["ProviderName"];
                            if (providerName != null) result = providerName.ToString();
                        }
                    }
                }
            }
            catch (ManagementException)
            {
            }
            return result;
        }

        public PsMetadata ToMetadata(bool withHelp = false)
        {
            // The node is named by the ordinal so that PopulateFromMetadata can parse it back, and
            // the ordinal is not stored as a separate value.
            var m = new PsMetadata(Ordinal.ToString(), null);
            m[ShareNameKeyName] = ShareName;
            m[DriveNameKeyName] = DriveName;
            m[PromptForCredentialsKeyName] = PromptForCredentials ? one : zero;
            m[ReplaceExistingMappingKeyName] = ReplaceExistingMapping ? one : zero;
            if (withHelp)
            {
                m.HelpNameValuePairs[ShareNameKeyName] = ShareNameHelp;
                m.HelpNameValuePairs[DriveNameKeyName] = DriveNameHelp;
                m.HelpNameValuePairs[PromptForCredentialsKeyName] = PromptForCredentialsHelp;
                m.HelpNameValuePairs[ReplaceExistingMappingKeyName] = ReplaceExistingMappingHelp;
            }
            return m;
        }
    }
}
