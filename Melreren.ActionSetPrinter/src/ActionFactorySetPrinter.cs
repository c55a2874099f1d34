/*
 * Exported through MEF as an IActionFactory, this factory builds ActionSetPrinter objects either
 * from stored metadata plus profile and action identifiers or from an existing ActionInfo. Its
 * name is taken from ActionSetPrinter.actionName, so both classes report the same action name.
 */
using System.ComponentModel.Composition;
using Melreren.AlvaDex;

namespace Melreren.ActionSetPrinter
{
    [Export(typeof(IActionFactory))]
    public class ActionFactorySetPrinter : IActionFactory
    {
        public const string Name = ActionSetPrinter.actionName;

        #region IActionFactory Members

        public string ActionName
        {
            get { return Name; }
        }

        public PsAction CreateAction(PsMetadata parameterMetadata, string profileGuid, string actionGuid)
        {
            return new ActionSetPrinter(parameterMetadata, profileGuid, actionGuid);
        }

        public PsAction CreateAction(ActionInfo actionInfo)
        {
            return new ActionSetPrinter(actionInfo);
        }

        public bool AvailableInUserProfiles
        {
            get { return true; }
        }

        #endregion
    }

}
