using System.ComponentModel;

namespace Melreren.ActionMapDrives
{
    /// <summary>
    /// Maps and unmaps one drive letter through mpr.dll (the declarations in ActionMapDrives).
    /// A failed call is thrown as a Win32Exception.
    /// </summary>
    public class NetworkDrive
    {
        /// <summary>
        /// Unmap even when files are open on the drive.
        /// </summary>
        public bool Force { get; set; }

        /// <summary>
        /// Keep the mapping in the user profile, so it is restored at the next logon.
        /// </summary>
        public bool Persistent { get; set; }

        public string LocalDrive { get; set; }

        public string ShareName { get; set; }

        public bool PromptForCredentials { get; set; }

        public bool SaveCredentials { get; set; }

        public void MapDrive()
        {
            var resource = new ActionMapDrives.structNetResource
            {
                iType = ActionMapDrives.RESOURCETYPE_DISK,
                sLocalName = LocalDrive,
                sRemoteName = ShareName
            };
            int flags = 0;
            if (Persistent) flags |= ActionMapDrives.CONNECT_UPDATE_PROFILE;
            if (PromptForCredentials) flags |= ActionMapDrives.CONNECT_INTERACTIVE | ActionMapDrives.CONNECT_PROMPT;
            if (SaveCredentials) flags |= ActionMapDrives.CONNECT_CMD_SAVECRED;
            int result = ActionMapDrives.WNetAddConnection2A(ref resource, null, null, flags);
            if (result != 0) throw new Win32Exception(result);
        }

        public void UnMapDrive()
        {
            int result = ActionMapDrives.WNetCancelConnection2A(LocalDrive, Persistent ? ActionMapDrives.CONNECT_UPDATE_PROFILE : 0, Force ? 1 : 0);
            if (result != 0) throw new Win32Exception(result);
        }
    }
}
