/*
 * Keeps the editor's state for one Custom Settings action in WPF dependency properties plus an
 * observable list of setting lines, which the tab body binds to. The three overrides move data
 * between ActionInfo and these properties. Loading turns the stored "1"/"0" flag into a bool and
 * wraps each CustomSetting in a CustomSettingLine. Saving rebuilds ActionInfo from the lines and
 * renumbers the settings. SetDefaults starts a new action with no lines and the placeholder name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// Editor-side model of one Custom Settings action. CustomSettingLines holds the settings shown
   /// in the tab body, in display order; Refresh is the "Refresh" flag of the action.
   /// </summary>
   public class ActionCustomSettingsViewModel : ActionViewModel
   {
      /// <summary>
      /// These are the stored forms of the Refresh flag; on load, any stored text other than "1"
      /// reads as false.
      /// </summary>
      private const string one = "1";
      private const string zero = "0";

      public TabBodyActionCustomSettings tabBody;

      public override bool AllowMultiple { get { return true; } }

      public ActionCustomSettingsViewModel(ProfileViewModel pvm, ActionInfo actionInfo)
         : base(pvm, actionInfo)
      {
         // The tab body gets this view model as its DataContext; the same instance is kept in
         // tabBody and assigned to the base TabBody.
         tabBody = new TabBodyActionCustomSettings(this);
         TabBody = tabBody;
      }

      public override string ActionName
      {
         get { return ActionCustomSettings.actionName; }
         // The setter ignores assignments, so the name always stays the action's constant.
         set { }
      }

      public static readonly DependencyProperty NameProperty = DependencyProperty.Register(
         "Name", typeof(string), typeof(ActionCustomSettingsViewModel));

      public override string Name
      {
         get { return (string)GetValue(NameProperty); }
         set { SetValue(NameProperty, value); }
      }

      public static readonly DependencyProperty RefreshProperty = DependencyProperty.Register(
         "Refresh", typeof(bool), typeof(ActionCustomSettingsViewModel));

      public bool Refresh
      {
         get { return (bool)GetValue(RefreshProperty); }
         set { SetValue(RefreshProperty, value); }
      }

      public ObservableCollection<CustomSettingLine> CustomSettingLines { get; set; }

      protected override void UpdateActionInfoFromProperties()
      {
         // A fresh ActionInfo, so that keys of removed settings do not survive; the settings are
         // numbered from zero in display order.
         ActionInfo = new ActionInfo(ActionInfo.ProfileGuid);
         ActionInfo.ActionName = ActionCustomSettings.actionName;
         ActionInfo[ActionCustomSettings.SettingsNameKeyName] = Name;
         ActionInfo[ActionCustomSettings.RefreshKeyName] = Refresh ? one : zero;
         int ordinal = 0;
         // Select runs ordinal++ once per line as ToList enumerates it, so ordinals are 0..n-1 in
         // display order. For example, three lines give keys "0Hive", "1Hive" and "2Hive",
         // whatever ordinals they had when loaded.
         IList<CustomSetting> settings = CustomSettingLines.Select(l => l.Csvm.ToCustomSetting(ordinal++)).ToList();
         CustomSetting.UpdateInfoFromSettingsCollection(ActionInfo, settings);
      }

      protected override void SetPropertiesFromActionInfo()
      {
         // A new collection replaces the old one, so reloading never keeps lines from earlier
         // contents.
         CustomSettingLines = new ObservableCollection<CustomSettingLine>();
         Name = ActionInfo[ActionCustomSettings.SettingsNameKeyName];
         Refresh = ActionInfo[ActionCustomSettings.RefreshKeyName] == one;
         // The lines follow ascending ordinal, because CreateSettingsList returns the settings
         // sorted that way.
         foreach (CustomSetting cs in CustomSetting.CreateSettingsList(ActionInfo))
         {
            CustomSettingLines.Add(new CustomSettingLine(this, new CustomSettingViewModel(cs, this)));
         }
      }

      protected override void SetDefaults()
      {
         CustomSettingLines = new ObservableCollection<CustomSettingLine>();
         // Refresh is left at the dependency property's default, false.
         Name = ActionCustomSettings.NewSettingsName;
      }
   }
}
