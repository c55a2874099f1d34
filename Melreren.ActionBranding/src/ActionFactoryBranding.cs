/*
 * Exported through MEF as an IActionFactory, it builds ActionBranding instances under the name
 * "ACTION.Branding", either from parameter metadata with profile and action ids or from a stored
 * ActionInfo.
 */
using System.ComponentModel.Composition;
using Melreren.AlvaDex;

namespace Melreren.ActionBranding
{
    [Export(typeof(IActionFactory))]
    public class ActionFactoryBranding : IActionFactory
    {
        public const string Name = "ACTION.Branding";
        public string ActionName
        {
            get { return Name; }
        }
        public PsAction CreateAction(PsMetadata parameterMetadata, string profileGuid, string actionGuid)
        {
            return new ActionBranding(parameterMetadata, profileGuid, actionGuid);
        }
        public PsAction CreateAction(ActionInfo actionInfo)
        {
            return new ActionBranding(actionInfo);
        }
        public bool AvailableInUserProfiles
        {
            get { return true; }
        }
    }


}
