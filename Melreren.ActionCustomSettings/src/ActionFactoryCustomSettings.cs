/*
 * Plugs the Custom Settings action into MEF discovery. The exported factory reports the action
 * name and builds an ActionCustomSettings from either stored form: a metadata node with its
 * profile and action GUIDs, or an ActionInfo.
 */
using System.ComponentModel.Composition;
using Melreren.AlvaDex;

namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// MEF discovers this factory through the IActionFactory contract export.
   /// </summary>
   [Export(typeof(IActionFactory))]
   public class ActionFactoryCustomSettings : IActionFactory
   {
      /// <summary>
      /// Same string as ActionCustomSettings.actionName.
      /// </summary>
      public const string Name = ActionCustomSettings.actionName;

      public string ActionName { get { return Name; } }

      public PsAction CreateAction(PsMetadata parameterMetadata, string profileGuid, string actionGuid)
      {
         return new ActionCustomSettings(parameterMetadata, profileGuid, actionGuid);
      }

      public PsAction CreateAction(ActionInfo actionInfo)
      {
         return new ActionCustomSettings(actionInfo);
      }

      /// <summary>
      /// Reports the action as usable in user profiles as well.
      /// </summary>
      public bool AvailableInUserProfiles { get { return true; } }
   }
}
