/*
 * Defines the map-drives action as a PsAction that holds a display name and an ordered list of
 * Mapping entries, and converts them between two stored forms. The flat ActionInfo form keeps the
 * name under "MappingsName" and each mapping's fields under keys prefixed with its ordinal, such
 * as "0ShareName". The PsMetadata form puts the name on the action node and one child per mapping
 * under a "Mappings" node. The Populate methods rebuild Mappings from either form, and
 * PopulateActionInfo and AddToMetadata write it back out, so Mappings must be filled before those
 * two run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Melreren.AlvaDex;

namespace Melreren.ActionMapDrives
{
    public class ActionMapDrives : PsAction
    {
        /// <summary>
        /// Win32 resource-type and connection flag values for use with the mpr.dll imports below.
        /// </summary>
        internal const int RESOURCETYPE_DISK = 1;
        internal const int CONNECT_INTERACTIVE = 8;
        internal const int CONNECT_PROMPT = 16;
        internal const int CONNECT_UPDATE_PROFILE = 1;
        internal const int CONNECT_REDIRECT = 128;
        internal const int CONNECT_COMMANDLINE = 2048;
        internal const int CONNECT_CMD_SAVECRED = 4096;

        /// <summary>
        /// These "A" entry points marshal strings as ANSI by the default CharSet, while
        /// WNetRestoreConnectionW is declared with CharSet.Unicode to match its wide entry point.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2A")]
        internal static extern int WNetAddConnection2A(ref structNetResource pstNetRes, string psPassword, string psUsername, int piFlags);

        [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2A")]
        internal static extern int WNetCancelConnection2A(string psName, int piFlags, int pfForce);

        [DllImport("mpr.dll", EntryPoint = "WNetConnectionDialog")]
        private static extern int WNetConnectionDialog(int phWnd, int piType);

        [DllImport("mpr.dll", EntryPoint = "WNetDisconnectDialog")]
        private static extern int WNetDisconnectDialog(int phWnd, int piType);

        [DllImport("mpr.dll", EntryPoint = "WNetRestoreConnectionW", CharSet = CharSet.Unicode)]
        private static extern int WNetRestoreConnectionW(int phWnd, string psLocalDrive);

        /// <summary>
        /// Mirrors the Win32 NETRESOURCE layout field for field and is passed by ref to
        /// WNetAddConnection2A, so the field order and types must not change.
        /// </summary>
        internal struct structNetResource
        {
            public int iScope;
            public int iType;
            public int iDisplayType;
            public int iUsage;
            public string sLocalName;
            public string sRemoteName;
            public string sComment;
            public string sProvider;
        }

        public string SettingsName { get; set; }

        public const string actionName = "ACTION.MapDrives";
        public override string ActionName { get { return actionName; } }

        public const string NewMappingsName = "< New mappings >";

        public const string MappingsNameKeyName = "MappingsName";

        /// <summary>
        /// PopulateFromMetadata finds the mappings only under a child with this name, so renaming
        /// it stops existing metadata from loading.
        /// </summary>
        const string SettingsKeyName = "Mappings";

        /// <summary>
        /// Null until PopulateFromMetadata or PopulateFromActionInfo runs, and both AddToMetadata
        /// and PopulateActionInfo iterate it.
        /// </summary>
        public IList<Mapping> Mappings;

        protected override bool AllowMultipleInstances { get { return true; } }

        const string MappingsNameHelp = @"This node represents the user-friendly name given to the collection of drive mappings embodied in this action.";
        const string MappingsHelp = @"This node represents the Map Drives action. The key's name must not be changed.";
        const string MappingsNodeHelp = @"This node represents the collection of mappings. It's keyname must not be changed.";

        protected override string HelpString { get { return MappingsHelp; } }

        protected override ActionInfo PopulateActionInfo(ActionInfo actionInfo)
        {
            // This key has no digits, so CreateMappingsList skips it and it never collides with
            // the ordinal-prefixed mapping keys.
            actionInfo[MappingsNameKeyName] = SettingsName;
            Mapping.UpdateInfoFromMappingCollection(actionInfo, Mappings);
            return actionInfo;
        }

        #region Constructors and factories

        public ActionMapDrives(ActionInfo info)
            : base(info)
        {
        }

        public ActionMapDrives(PsMetadata actionMetadata, string profileGuid, string actionGuid)
            : base(actionMetadata, profileGuid, actionGuid)
        {
        }

        #endregion

        public override void PerformAction()
        {
        }

        protected override void AddToMetadata(bool withHelp, PsMetadata metadata)
        {
            // The name is stored on the action node itself, while each mapping becomes a child of
            // this node named by its ordinal (see Mapping.ToMetadata).
            PsMetadata rootNode = new PsMetadata(SettingsKeyName, MappingsNodeHelp);
            metadata.AddChild(rootNode);
            metadata[MappingsNameKeyName] = SettingsName;
            if (withHelp)
            {
                metadata.HelpNameValuePairs[MappingsNameKeyName] = MappingsNameHelp;
            }
            foreach (Mapping m in Mappings)
            {
                rootNode.AddChild(m.ToMetadata(withHelp));
            }
        }

        protected override void PopulateFromMetadata(PsMetadata actionMetadata)
        {
            Mappings = new List<Mapping>();
            SettingsName = actionMetadata[MappingsNameKeyName];
            PsMetadata root = actionMetadata.GetChild(SettingsKeyName);
            // A missing mappings node leaves Mappings as an empty list rather than null.
            if (root != null)
            {
                // Mappings are sorted by their numeric ordinal, so "2" comes before "10".
                foreach (Mapping m in root.GetChildren().Values.Select(m => new Mapping(m)).OrderBy(m => m.Ordinal))
                {
                    this.Mappings.Add(m);
                }
            }
        }

        protected override void PopulateFromActionInfo(ActionInfo actionInfo)
        {
            SettingsName = actionInfo[MappingsNameKeyName];
            // Keys are parsed by their numeric prefix, so keys without digits, such as the name
            // key, are ignored.
            Mappings = Mapping.CreateMappingsList(actionInfo);
        }
    }
}
