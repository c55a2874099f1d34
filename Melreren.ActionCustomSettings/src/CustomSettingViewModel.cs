/*
 * Holds the editable state of one registry custom setting for WPF binding. A view model is loaded
 * from a CustomSetting, set to defaults for a new entry, or copied from another view model for
 * editing. Most members are dependency properties so that bound controls update. SettingValue is a
 * plain field holding the raw value, and its type depends on ValueKind. Edits reach a
 * CustomSetting only through UpdateViewModel, which writes into the wrapped setting, or through
 * ToCustomSetting, which builds a new one.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Win32;


namespace Melreren.ActionCustomSettings
{
   public class CustomSettingViewModel : DependencyObject
   {
      /// <summary>
      /// Choice lists for the hive and kind selectors; copies made by CopyFromClone share these
      /// same collections.
      /// </summary>
      public ObservableCollection<string> Hives { get; set; }
      public ObservableCollection<string> Kinds { get; set; }
      public ActionCustomSettingsViewModel Avm { get; private set; }
      /// <summary>
      /// Set by CopyFromClone to the view model whose values were copied in; the editor uses it to
      /// push validated edits back.
      /// </summary>
      public CustomSettingViewModel ClonedFrom { get; private set; }
      /// <summary>
      /// Raw value in the form the edit controls expect, such as a string, string[], byte[], int or
      /// long; because it is a plain field, changing it raises no binding notification.
      /// </summary>
      private object settingValue;

      public bool IsEnabled
      {
         get { return (bool)GetValue(IsEnabledProperty); }
         set { SetValue(IsEnabledProperty, value); }
      }

      public static readonly DependencyProperty IsEnabledProperty =
         DependencyProperty.Register("IsEnabled", typeof(bool), typeof(CustomSettingViewModel));

      public string Hive
      {
         get { return (string)GetValue(HiveProperty); }
         set { SetValue(HiveProperty, value); }
      }

      public static readonly DependencyProperty HiveProperty =
         DependencyProperty.Register("Hive", typeof(string), typeof(CustomSettingViewModel));

      public string KeyString
      {
         get { return (string)GetValue(KeyStringProperty); }
         set { SetValue(KeyStringProperty, value); }
      }

      public static readonly DependencyProperty KeyStringProperty =
         DependencyProperty.Register("KeyString", typeof(string), typeof(CustomSettingViewModel));

      public string PairName
      {
         get { return (string)GetValue(PairNameProperty); }
         set { SetValue(PairNameProperty, value); }
      }

      public static readonly DependencyProperty PairNameProperty =
         DependencyProperty.Register("PairName", typeof(string), typeof(CustomSettingViewModel));

      /// <summary>
      /// Text form of the value for display; it is computed when a CustomSetting is loaded and
      /// copied by CopyFromClone, and later changes to SettingValue do not recompute it here.
      /// </summary>
      public string DisplayValue
      {
         get { return (string)GetValue(DisplayValueProperty); }
         set { SetValue(DisplayValueProperty, value); }
      }

      public static readonly DependencyProperty DisplayValueProperty =
         DependencyProperty.Register("DisplayValue", typeof(string), typeof(CustomSettingViewModel));

      public string ValueKind
      {
         get { return (string)GetValue(ValueKindProperty); }
         set { SetValue(ValueKindProperty, value); }

      }

      public static readonly DependencyProperty ValueKindProperty =
         DependencyProperty.Register("ValueKind", typeof(string), typeof(CustomSettingViewModel));

      public object SettingValue
      {
         get { return settingValue; }
         set { settingValue = value; }
      }

      /// <summary>
      /// The underlying custom setting.
      /// For a new entry, this is null.
      /// </summary>
      public CustomSetting CustomSetting { get; private set; }

      /// <summary>
      /// Builds an editing copy: every value, including Avm and the shared Hives and Kinds lists,
      /// comes from clonedFrom, and CustomSetting is set to null because the copy wraps no stored
      /// setting.
      /// </summary>
      public CustomSettingViewModel(CustomSettingViewModel clonedFrom)
      {
         CopyFromClone(clonedFrom);
         this.CustomSetting = null;
      }

      public CustomSettingViewModel(CustomSetting customSetting, ActionCustomSettingsViewModel avm)
      {
         // Hive names are RegistryHive member names, which Enum.TryParse in
         // UpdateCustomSettingFromViewModel turns back into members; PerformanceData is not
         // offered.
         Hives = new ObservableCollection<string>();
         Hives.Add(RegistryHive.ClassesRoot.ToString());
         Hives.Add(RegistryHive.LocalMachine.ToString());
         Hives.Add(RegistryHive.CurrentUser.ToString());
         Hives.Add(RegistryHive.Users.ToString());
         Hives.Add(RegistryHive.CurrentConfig.ToString());

         Kinds = new ObservableCollection<string>();
         foreach (string kindString in CustomSetting.RegistryValueKinds)
            Kinds.Add(kindString);

         CustomSetting = customSetting;
         Avm = avm;
         // A null avm throws here.
         IsEnabled = avm.IsEnabled;

         // A null setting means a new entry, which starts in CurrentUser as an empty String value.
         if (customSetting == null)
         {
            Hive = RegistryHive.CurrentUser.ToString();
            KeyString = "";
            PairName = "";
            DisplayValue = "";
            SettingValue = "";
            ValueKind = "String";
         }
         else
         {
            Hive = customSetting.Hive.ToString();
            KeyString = customSetting.KeyString;
            PairName = customSetting.PairName;
            SettingValue = customSetting.SettingValue;
            ValueKind = customSetting.ValueKind.ToString();
            // Computed after SettingValue and ValueKind are set because it is derived from both.
            DisplayValue = RegistryValueTranslator.RegistryRepresentationToDisplayString(SettingValue, ValueKind, false);
         }
      }   // END constructor CustomSettingViewModel(CustomSetting customSetting)

      /// <summary>
      /// Copies the view model values from a clone.
      /// </summary>
      /// <param name="clone">Clone to copy from</param>
      public void CopyFromClone(CustomSettingViewModel clone)
      {
         // Copies by reference: array values in SettingValue and the Hives and Kinds collections
         // end up shared with the source, and ClonedFrom is set to the source.
         Hives        = clone.Hives;
         Kinds        = clone.Kinds;
         Avm          = clone.Avm;
         ClonedFrom   = clone;
         IsEnabled    = clone.IsEnabled;
         KeyString    = clone.KeyString;
         PairName     = clone.PairName;
         DisplayValue = clone.DisplayValue;
         ValueKind    = clone.ValueKind;
         Hive         = clone.Hive;
         SettingValue = clone.SettingValue;
      }

      public void UpdateViewModel()
      {
         // Writes the current values into the wrapped CustomSetting in place.
         UpdateCustomSettingFromViewModel(this.CustomSetting);
      }

      /// <summary>
      /// Builds a new CustomSetting from the current values and stamps it with the given ordinal.
      /// </summary>
      public CustomSetting ToCustomSetting(int ordinal)
      {
         CustomSetting customSetting = new CustomSetting();
         UpdateCustomSettingFromViewModel(customSetting);
         customSetting.Ordinal = ordinal;
         return customSetting;
      }

      private void UpdateCustomSettingFromViewModel(CustomSetting cs)
      {
         RegistryHive hive;
         // Hive holds a RegistryHive member name, so parsing maps it back; for example
         // "CurrentUser" becomes RegistryHive.CurrentUser.
         Enum.TryParse<RegistryHive>(Hive, out hive);
         cs.Hive = hive;
         cs.KeyString = KeyString;
         cs.PairName = PairName;
         cs.SettingValue = SettingValue;
         cs.ValueKind = ValueKind;
         // PairValue is the string form of the raw value for the given kind, produced by
         // RegistryValueTranslator.
         cs.PairValue = RegistryValueTranslator.RegistryRepresentationToString(SettingValue, ValueKind);
      }
   }   // END class CustomSettingViewModel
}
