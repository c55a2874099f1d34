/*
 * Holds one registry value to be written and converts it between three forms: ordinal-prefixed
 * keys in an ActionInfo, a metadata node, and the typed object handed to the registry. Stored
 * strings go through SetValue, which keeps SettingValue in step with PairValue and ValueKind via
 * RegistryValueTranslator. UpdateActionInfo and ToMetadata write the string fields back out
 * unchanged. WriteToRegistry parses ValueKind, opens the hive, creates the key path if needed and
 * writes SettingValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Melreren.AlvaDex;

namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// One registry name/value pair that the action writes: Hive\KeyString\PairName, of kind
   /// ValueKind. In ActionInfo its values are stored under keys prefixed by Ordinal (e.g.
   /// "2PairName"); in metadata, as a node named by its Ordinal. PairValue is the stored string
   /// form of SettingValue (see RegistryValueTranslator).
   /// </summary>
   public class CustomSetting
   {
      public int Ordinal { get; set; }
      public RegistryHive Hive { get; set; }
      public string KeyString { get; set; }
      public string PairName { get; set; }
      public string ValueKind { get; set; }
      public string PairValue { get; set; }
      public object SettingValue { get; set; }

      public const string HiveKeyName = "Hive";
      public const string KeyStringKeyName = "KeyString";
      public const string PairNameKeyName = "PairName";
      public const string ValueKindKeyName = "ValueKind";
      public const string PairValueKeyName = "PairValue";

      const string HiveHelp = "The registry hive: ClassesRoot, LocalMachine, CurrentUser, Users or CurrentConfig. CurrentUser is the logged-in user's hive.";
      const string KeyStringHelp = "The path of the key under the hive, without leading or trailing backslashes.";
      const string PairNameHelp = "The name of the value to write.";
      const string ValueKindHelp = "The kind of the value: String, ExpandString, Binary, DWord, QWord or MultiString.";
      const string PairValueHelp = "The value: decimal for DWord and QWord, hexadecimal digits for Binary, strings separated by the character U+FF00 for MultiString.";

      /// <summary>
      /// The value kinds the editor offers, as RegistryValueKind names.
      /// </summary>
      public static IList<string> RegistryValueKinds =
         new ReadOnlyCollection<string>("String,ExpandString,Binary,DWord,QWord,MultiString".Split(',').ToList());

      /// <summary>
      /// Splits a key into its leading digits and the rest. For example, "12PairValue" gives
      /// ordinal "12" and type "PairValue", and "7" alone gives type "".
      /// </summary>
      static Regex groupNumberRegex = new Regex(@"(?'ordinal'\d+)(?'type'\D*)");

      public CustomSetting()
      {
         // With nothing loaded, a setting is an empty String value under CurrentUser.
         Hive = RegistryHive.CurrentUser;
         KeyString = "";
         PairName = "";
         ValueKind = "String";
         PairValue = "";
         SettingValue = "";
      }

      public CustomSetting(PsMetadata metadata)
         : this()
      {
         int ordinal = 0;
         // A node name that is not a number leaves the ordinal at 0.
         int.TryParse(metadata.Name, out ordinal);
         Ordinal = ordinal;
         // ValueKind is applied before PairValue, so the last conversion uses the stored kind. The
         // ValueKind step converts the still-empty PairValue, which for DWord gives 0.
         SetValue(HiveKeyName, metadata[HiveKeyName]);
         KeyString = metadata[KeyStringKeyName];
         PairName = metadata[PairNameKeyName];
         SetValue(ValueKindKeyName, metadata[ValueKindKeyName]);
         SetValue(PairValueKeyName, metadata[PairValueKeyName]);
      }

      /// <summary>
      /// Sets one field from its stored string; the value is converted with the kind read so far.
      /// </summary>
      void SetValue(string type, string value)
      {
         // Any other type string is ignored. So a key like "3Foo" still creates setting 3 in
         // CreateSettingsList but sets nothing on it.
         switch (type)
         {
            case HiveKeyName:
               RegistryHive hive;
               // If the hive does not parse, the earlier value stays (CurrentUser by default).
               // Enum.TryParse also accepts numeric strings.
               if (Enum.TryParse(value, out hive)) Hive = hive;
               break;
            case KeyStringKeyName: KeyString = value; break;
            case PairNameKeyName: PairName = value; break;
            case ValueKindKeyName:
               // An empty kind keeps the current kind, but the value is still reconverted.
               if (!Utilities.IsEmpty(value)) ValueKind = value;
               SettingValue = RegistryValueTranslator.StringToRegistryRepresentation(PairValue, ValueKind);
               break;
            case PairValueKeyName:
               PairValue = value;
               // For DWord or QWord, a PairValue that is not a decimal number makes int.Parse or
               // long.Parse throw out of this call.
               SettingValue = RegistryValueTranslator.StringToRegistryRepresentation(PairValue, ValueKind);
               break;
         }
      }

      public void UpdateActionInfo(ActionInfo actionInfo)
      {
         // Keys are the decimal ordinal followed by the field name: ordinal 2 writes "2Hive",
         // "2KeyString", "2PairName", "2ValueKind" and "2PairValue".
         string o = Ordinal.ToString();
         actionInfo[o + HiveKeyName] = Hive.ToString();
         actionInfo[o + KeyStringKeyName] = KeyString;
         actionInfo[o + PairNameKeyName] = PairName;
         actionInfo[o + ValueKindKeyName] = ValueKind;
         actionInfo[o + PairValueKeyName] = PairValue;
      }

      public static void UpdateInfoFromSettingsCollection(ActionInfo actionInfo, IEnumerable<CustomSetting> settings)
      {
         foreach (CustomSetting s in settings)
            s.UpdateActionInfo(actionInfo);
      }

      /// <summary>
      /// Builds the settings from the ordinal-prefixed keys of an ActionInfo, in ordinal order.
      /// </summary>
      public static IList<CustomSetting> CreateSettingsList(ActionInfo info)
      {
         // Keys are grouped by ordinal, and the settings come back in ascending ordinal whatever
         // the key order. Gaps are kept as they are: ordinals 0, 2 and 5 give three settings.
         var settings = new SortedDictionary<int, CustomSetting>();
         // Whichever of ValueKind and PairValue comes last converts the value with both.
         foreach (var item in info._SettingsCollection.ToDictionary())
         {
            Match m = groupNumberRegex.Match(item.Key);
            int ordinal;
            // m.Index == 0 rejects keys whose digits are not at the start, such as "x1Hive".
            // "Refresh" does not match at all. int.TryParse rejects a digit run too large for int.
            if (m.Success && m.Index == 0 && int.TryParse(m.Groups["ordinal"].Value, out ordinal))
            {
               CustomSetting setting;
               if (!settings.TryGetValue(ordinal, out setting))
                  settings[ordinal] = setting = new CustomSetting { Ordinal = ordinal };
               setting.SetValue(m.Groups["type"].Value, item.Value);
            }
         }
         return settings.Values.ToList();
      }

      public PsMetadata ToMetadata(bool withHelp = false)
      {
         // The node is named by the ordinal alone and carries no help text of its own.
         var m = new PsMetadata(Ordinal.ToString(), null);
         m[HiveKeyName] = Hive.ToString();
         m[KeyStringKeyName] = KeyString;
         m[PairNameKeyName] = PairName;
         m[ValueKindKeyName] = ValueKind;
         m[PairValueKeyName] = PairValue;
         if (withHelp)
         {
            m.HelpNameValuePairs[HiveKeyName] = HiveHelp;
            m.HelpNameValuePairs[KeyStringKeyName] = KeyStringHelp;
            m.HelpNameValuePairs[PairNameKeyName] = PairNameHelp;
            m.HelpNameValuePairs[ValueKindKeyName] = ValueKindHelp;
            m.HelpNameValuePairs[PairValueKeyName] = PairValueHelp;
         }
         return m;
      }

      /// <summary>
      /// Writes the value, of its kind, under Hive\KeyString\PairName. In the service the current
      /// user's hive is HKEY_USERS\&lt;UserSid&gt;.
      /// </summary>
      public void WriteToRegistry(string userSid)
      {
         // Enum.Parse throws for a kind that is not a RegistryValueKind name, and it does so
         // before any key is opened.
         RegistryValueKind kind = (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), ValueKind);
         // CurrentUser goes through HKEY_USERS\<userSid> instead of Registry.CurrentUser, so the
         // value lands in that user's hive whatever account runs this. If that subkey does not
         // exist, OpenSubKey returns null and the CreateSubKey call below throws.
         RegistryKey baseKey = Hive == RegistryHive.CurrentUser
            ? Registry.Users.OpenSubKey(userSid, true)
            : RegistryKey.OpenBaseKey(Hive, RegistryView.Default);
         using (baseKey)
         using (RegistryKey key = baseKey.CreateSubKey(KeyString))
            key.SetValue(PairName, SettingValue, kind);
      }
   }
}
