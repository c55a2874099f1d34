/*
 * Runs a saved map-drives action by rebuilding its mappings from the stored ActionInfo and
 * performing each one in turn.
 */
using System.Windows;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;

namespace Melreren.ActionMapDrives
{
    class FrontEndActionMapDrives : FrontEndAction
    {
        ProfileInfo profileInfo;
        ActionInfo actionInfo;

        public FrontEndActionMapDrives(ActionInfo actionInfo, ProfileInfo profileInfo)
            : base(actionInfo, profileInfo)
        {
            this.profileInfo = profileInfo;
            this.actionInfo = actionInfo;
        }

        public override IDeferredAction PerformAction()
        {
            // The list comes back sorted by ordinal, and each Mapping.PerformAction catches its
            // own errors, so one failed mapping does not stop the later ones.
            var mappings = Mapping.CreateMappingsList(actionInfo);
            foreach (Mapping m in mappings)
            {
                m.PerformAction();
            }
            return null;
        }
    }
}
