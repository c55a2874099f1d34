using Melreren.AlvaDex;

namespace Melreren.WPF.Controls
{
    /// <summary>
    /// The front-end side of an action, run in the user's session when its profile becomes
    /// current. It may hand back an IDeferredAction to run after all actions of the profile.
    /// </summary>
    public abstract class FrontEndAction
    {
        public ActionInfo ActionInfo { get; private set; }
        public ProfileInfo ProfileInfo { get; private set; }

        protected FrontEndAction(ActionInfo actionInfo, ProfileInfo profileInfo)
        {
            ActionInfo = actionInfo;
            ProfileInfo = profileInfo;
        }

        public abstract IDeferredAction PerformAction();
    }
}
