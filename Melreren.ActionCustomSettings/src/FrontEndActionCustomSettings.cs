/*
 * Front-end action for custom settings that requests a deferred action only when the action's
 * refresh setting is turned on.
 */
using Melreren.AlvaDex;
using Melreren.WPF.Controls;


namespace Melreren.ActionCustomSettings
{
    internal class FrontEndActionCustomSettings : FrontEndAction
   {
        private const string one = "1";
        private ProfileInfo profileInfo;
        private ActionInfo actionInfo;

        public FrontEndActionCustomSettings(ActionInfo actionInfo, ProfileInfo profileInfo)
            : base(actionInfo, profileInfo)
        {
            this.profileInfo = profileInfo;
            this.actionInfo = actionInfo;
        }

        public override IDeferredAction PerformAction()
      {
         IDeferredAction deferredAction = null;
         // The refresh entry must equal "1" exactly; any other value returns null, so no deferred
         // action is scheduled.
         if (actionInfo[ActionCustomSettings.RefreshKeyName] == one)
            deferredAction = new ActionCustomSettingsDeferredAction();

         return deferredAction;
      }
   }
}
