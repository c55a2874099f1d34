using System.ComponentModel.Composition;


namespace Melreren.AlvaDex
{
    /// <summary>
    /// Factory for one action type; ActionName is the key that matches an action to its factory.
    /// </summary>
    public interface IActionFactory
    {
        /// <summary>
        /// Gets the name of the action that this factory instance can create
        /// </summary>
        string ActionName { get; }

        /// <summary>
        /// Gets whether an action can exist in user editable profiles
        /// </summary>
        bool AvailableInUserProfiles { get; }

        /// <summary>
        /// Creates a PsAction object
        /// </summary>
        /// <param name="parameterMetadata"></param>
        /// <param name="profileGuid"></param>
        /// <param name="actionGuid"></param>
        /// <returns></returns>
        PsAction CreateAction(PsMetadata parameterMetadata, string profileGuid, string actionGuid);

        /// <summary>
        /// Creates a PsAction object from an ActionInfo object
        /// </summary>
        /// <param name="actionInfo"></param>
        /// <returns></returns>
        PsAction CreateAction(ActionInfo actionInfo);
    }
}
