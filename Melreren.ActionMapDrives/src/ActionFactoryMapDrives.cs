/*
 * Registers the map-drives action with the host through a MEF export and builds ActionMapDrives
 * instances, either from a metadata tree or from a flat ActionInfo, under the shared
 * "ACTION.MapDrives" name. It reports that multiple instances are allowed but that the action is
 * not available in user profiles.
 */
using System.ComponentModel.Composition;
using Melreren.AlvaDex;

namespace Melreren.ActionMapDrives
{
    [Export(typeof(IActionFactory))]
    public class ActionFactoryMapDrives : IActionFactory
    {
        public const string Name = "ACTION.MapDrives";

        public string ActionName { get { return Name; } }

        public PsAction CreateAction(PsMetadata parameterMetadata, string profileGuid, string actionGuid)
        {
            return new ActionMapDrives(parameterMetadata, profileGuid, actionGuid);
        }

        public PsAction CreateAction(ActionInfo actionInfo)
        {
            return new ActionMapDrives(actionInfo);
        }

        public bool AvailableInUserProfiles { get { return false; } }

        public bool MultipleInstancesAllowed { get { return true; } }
    }
}
