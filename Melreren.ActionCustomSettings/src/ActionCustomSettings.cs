/*
 * Holds one Custom Settings action in the two stored forms it can take, and writes its settings to
 * the registry. The same three values (name, Refresh flag, Settings list) are read from an
 * ActionInfo or from a metadata tree, and written back to either. In ActionInfo, CustomSetting
 * flattens each setting into keys that start with its ordinal. In metadata, each setting is a
 * child node of a "Settings" node. PerformAction, PopulateActionInfo and AddToMetadata all
 * enumerate Settings without a null check, so one of the Populate methods must have filled it
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melreren.AlvaDex;

namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// Persisted form of the action: a display name, a "Refresh" flag ("1": the front end tells
   /// running programs that settings changed) and a list of CustomSetting entries, read from and
   /// written to either ActionInfo or PsMetadata.
   /// </summary>
   public class ActionCustomSettings : PsAction
   {
      public const string actionName = "ACTION.CustomSettings";
      public override string ActionName { get { return actionName; } }

      public const string NewSettingsName = "< New settings >";
      public const string SettingsNameKeyName = "CustomSettingsName";
      public const string RefreshKeyName = "Refresh";
      const string SettingsKeyName = "Settings";

      public string SettingsName { get; set; }
      public string Refresh { get; set; }
      public IList<CustomSetting> Settings;

      protected override bool AllowMultipleInstances { get { return true; } }

      const string SettingsNameHelp = @"This node represents the user-friendly name given to the collection of custom settings embodied in this action.";
      const string RefreshHelp = @"Set to ""1"" to tell running programs that settings have changed once the values are written, or ""0"" otherwise.";
      const string CustomSettingsHelp = @"This node represents the Custom Settings action. The key's name must not be changed.";
      const string SettingsNodeHelp = @"This node represents the collection of registry settings. Its keyname must not be changed.";

      protected override string HelpString { get { return CustomSettingsHelp; } }

      public ActionCustomSettings(ActionInfo info)
         : base(info)
      {
      }

      public ActionCustomSettings(PsMetadata actionMetadata, string profileGuid, string actionGuid)
         : base(actionMetadata, profileGuid, actionGuid)
      {
      }

      /// <summary>
      /// Writes every setting for the logged-in user; a setting that fails is logged and the rest
      /// are still written.
      /// </summary>
      public override void PerformAction()
      {
         // Writes happen in ascending Ordinal, so when two entries target the same hive, key and
         // value name, the higher ordinal is written last and its value stays.
         foreach (CustomSetting s in Settings.OrderBy(s => s.Ordinal))
         {
            try
            {
               // UserSid picks the HKEY_USERS subkey that CurrentUser settings are written under
               // (see CustomSetting.WriteToRegistry).
               s.WriteToRegistry(Configuration.OnlyConfiguration.UserSid);
            }
            catch (Exception e)
            {
               Utilities.LogError(string.Format("ACTION.CustomSettings error writing {0}\\{1}\\{2}", s.Hive, s.KeyString, s.PairName), e);
            }
         }
      }

      protected override ActionInfo PopulateActionInfo(ActionInfo actionInfo)
      {
         actionInfo[SettingsNameKeyName] = SettingsName;
         actionInfo[RefreshKeyName] = Refresh;
         // This only assigns keys and never removes them. Keys of settings no longer in Settings
         // stay in the given actionInfo if they were already there.
         CustomSetting.UpdateInfoFromSettingsCollection(actionInfo, Settings);
         return actionInfo;
      }

      protected override void PopulateFromActionInfo(ActionInfo actionInfo)
      {
         SettingsName = actionInfo[SettingsNameKeyName];
         Refresh = actionInfo[RefreshKeyName];
         // CreateSettingsList only takes keys that begin with digits, so the "CustomSettingsName"
         // and "Refresh" keys read above are never parsed as settings.
         Settings = CustomSetting.CreateSettingsList(actionInfo);
      }

      protected override void AddToMetadata(bool withHelp, PsMetadata metadata)
      {
         // The "Settings" node is attached first and filled below; each setting becomes a child
         // node named by its ordinal.
         PsMetadata rootNode = new PsMetadata(SettingsKeyName, SettingsNodeHelp);
         metadata.AddChild(rootNode);
         metadata[SettingsNameKeyName] = SettingsName;
         metadata[RefreshKeyName] = Refresh;
         if (withHelp)
         {
            // Help texts are attached only when withHelp is set; the values themselves are written
            // either way.
            metadata.HelpNameValuePairs[SettingsNameKeyName] = SettingsNameHelp;
            metadata.HelpNameValuePairs[RefreshKeyName] = RefreshHelp;
         }
         foreach (CustomSetting s in Settings)
         {
            rootNode.AddChild(s.ToMetadata(withHelp));
         }
      }

      protected override void PopulateFromMetadata(PsMetadata actionMetadata)
      {
         SettingsName = actionMetadata[SettingsNameKeyName];
         Refresh = actionMetadata[RefreshKeyName];
         // A missing "Settings" node gives an empty list rather than null, so later enumeration
         // works. Child nodes are sorted by the Ordinal parsed from their names, which is 0 for a
         // name that is not a number.
         PsMetadata root = actionMetadata.GetChild(SettingsKeyName);
         Settings = root == null ? new List<CustomSetting>() :
            root.GetChildren().Values.Select(m => new CustomSetting(m)).OrderBy(s => s.Ordinal).ToList();
      }
   }
}
