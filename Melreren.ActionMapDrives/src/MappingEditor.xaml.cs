/*
 * Drives the dialog for editing one mapping. It offers a list of candidate drive letters, binds
 * the share name to a MappingViewModel and commits the edit only after validation passes. The
 * letter list starts as C through Z minus the system drive and is then refined with WMI data.
 * Mapped letters show their share, other devices show a volume name or description, and local
 * drives are removed. The combo box items are built in the same order as the dictionary keys, and
 * GetIndexFromDriveID relies on that order to turn a stored letter into a selection index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Melreren.AlvaDex;
using System.IO;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.ActionMapDrives
{
    /// <summary>
    /// Interaction logic for MappingEditor.xaml
    /// </summary>
    public partial class MappingEditor : Window
    {
        public const int ControlMaxWidth = 500;

        public MappingViewModel Mvm;

        public bool Validated { get; set; }

        /// <summary>
        /// Maps a drive ID such as "H:" to its display text. It is filled once in the constructor
        /// and not changed afterwards, so its key order matches the combo box items.
        /// </summary>
        private IDictionary<string, string> Drives { get; set; }

        public MappingEditor()
        {
            InitializeComponent();
            Drives = GetDrives();
            Validated = false;
            foreach (var drive in Drives)
            {
                Label label = new Label();
                label.Content = drive.Value;
                cboDriveLetter.Items.Add(label);
            }
        }

        /// <summary>
        /// Returns the key's position in enumeration order, for example 2 when "F:" is the third
        /// key. When no key matches, the result equals the number of keys.
        /// </summary>
        private int GetIndexFromDriveID(string id)
        {
            int result = 0;
            foreach (string driveID in Drives.Keys)
            {
                if (driveID == id)
                {
                    return result;
                }
                result += 1;
            }
            return result;
        }

        /// <summary>
        /// Returns a list of all available drive letters, and a concise description.
        /// </summary>
        private static IDictionary<string, string> GetDrives()
        {
            IDictionary<string, string> driveDictionary = new Dictionary<string, string>();
            // Path.GetPathRoot gives a root such as "C:\", and Substring keeps "C:" so that it
            // matches the dictionary key form.
            string systemDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            systemDrive = systemDrive.Substring(0, 2);
            "CDEFGHIJKLMNOPQRSTUVWXYZ".ToList<char>().ForEach(c => driveDictionary[c + ":"] = c + ":");
            driveDictionary.Remove(systemDrive);
            try
            {
                using (ManagementObjectSearcher driveSearcher = new ManagementObjectSearcher("root\\CIMV2",
                   "SELECT * FROM Win32_LogicalDisk"))
                using (ManagementObjectCollection disks = driveSearcher.Get())
                {
                    foreach (ManagementObject queryObj in disks)
                    {
                        UpdateDictionaryFromEntry(driveDictionary, queryObj);
                    }
                }
            }
            catch (ManagementException e)
            {
                // On a WMI failure the dictionary keeps its plain entries, each labelled with its
                // own letter.
                Utilities.LogError("ActionMapDrives error getting drive mappings", e);
            }
            return driveDictionary;
        }

        private static void UpdateDictionaryFromEntry(IDictionary<string, string> driveDictionary, ManagementObject queryObj)
        {
            try
            {
                // Any exception while reading, such as a null Description or ProviderName, is
                // caught below and leaves this entry unchanged.
                string driveID = queryObj["DeviceID"].ToString();
                string description = queryObj["Description"].ToString();
                var driveType = (UInt32)queryObj["DriveType"];
                string volumeName = (string)queryObj["VolumeName"];
                // Only letters still in the list are touched, so the system drive and IDs outside
                // C to Z are ignored.
                if (driveDictionary.ContainsKey(driveID))
                {
                    string value;
                    switch (driveType)
                    {
                        case 4: // Network Drive
                            value = queryObj["ProviderName"].ToString();
                            break;
                        case 3: // Local Drive
                            try
                            {
                                driveDictionary.Remove(driveID);
                            }
                            catch (Exception) { }
                            return;
                        default:
                            // A non-empty volume name is preferred over the WMI description.
                            if (volumeName != null && volumeName != "")
                                value = volumeName;
                            else
                                value = description;
                            break;
                    }
                    // The display text begins with the two-character ID, which Validate later cuts
                    // back out, e.g. "H: \\server\share" yields "H:".
                    driveDictionary[driveID] = driveID + " " + value;
                }

            }
            catch (Exception) { return; }
        }

        /// <summary>
        /// Construct for new mapping
        /// </summary>
        public MappingEditor(MappingViewModel mvm, bool newEntry = false)
            : this()
        {
            // Mvm is also the DataContext, so the bound fields edit it directly.
            Mvm = mvm;
            DataContext = mvm;
            if (newEntry)
            {
                // A new entry preselects the first offered letter, while an existing entry selects
                // its stored letter below.
                cboDriveLetter.SelectedIndex = 0;
            }
            txtShareName.Focus();
            if (!newEntry)
            {
                cboDriveLetter.SelectedIndex = GetIndexFromDriveID(Mvm.DriveLetter);
            }
        }

        public MappingEditor(Mapping mapping, ActionMapDrivesViewModel avm)
            : this()
        {
            try
            {
                // Errors while building the view model are logged, and the dialog opens with
                // whatever was set before the failure.
                Mvm = new MappingViewModel(mapping, avm);
                DataContext = Mvm;
                cboDriveLetter.SelectedIndex = GetIndexFromDriveID(Mvm.DriveLetter);
            }
            catch (Exception e)
            {
                Utilities.LogError("Error constructing MappingControl", e);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open while validation fails, and Validated records whether it
            // closed after passing.
            Validated = Validate();
            if (Validated)
            {
                // When Mvm is a clone, its edits reach the original view model only here, after
                // validation.
                if (Mvm.ClonedFrom != null)
                {
                    Mvm.ClonedFrom.CopyFromClone(Mvm);
                }
                this.Close();
            }
        }

        private bool Validate()
        {
            // With no selection, the method returns false without showing any message.
            Label selected = (Label)cboDriveLetter.SelectedItem;
            if (selected == null) return false;
            var result = true;
            // DriveLetter is written before the checks run, so it changes on Mvm even when
            // validation fails.
            Mvm.DriveLetter = ((string)selected.Content).Substring(0, 2);

            try
            {
                string msg = null;
                // The share name is checked before the drive letter, and only the first failing
                // check is reported.
                if (!Mvm.ShareNameIsValid())
                {
                    msg = "Error: The share name is invalid.";
                }
                else if (!Mvm.DriveLetterIsValid())
                {
                    msg = "Error: The drive letter is invalid.";
                }
                result = (msg == null);
                if (!result)
                {
                    Utilities.ShowErrorMessage(msg);
                }
            }
            catch (Exception)
            {
                // An exception from the checks counts as a failure and shows no message.
                result = false;
            }
            return result;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Get type of the FolderBrowserDialog instance.
                Type t = folderDlg.GetType();
                // Get FieldInfo instance for the "rootFolder" field.
                FieldInfo fi = t.GetField("rootFolder", BindingFlags.Instance | BindingFlags.NonPublic);
                // Set the value of the rootFolder to the Network folder (CSIDL_NETWORK, 0x0012).
                // CSIDL values: http://msdn.microsoft.com/en-us/library/windows/desktop/bb762494(v=vs.85).aspx
                fi.SetValue(folderDlg, (Environment.SpecialFolder)18);

                // After the dialog closes, any non-empty SelectedPath replaces the share name in
                // both the view model and the text box.
                folderDlg.ShowDialog();
                if (!string.IsNullOrEmpty(folderDlg.SelectedPath))
                {
                    Mvm.ShareName = folderDlg.SelectedPath;
                    txtShareName.Text = folderDlg.SelectedPath;
                }
            }
        }
    }
}
