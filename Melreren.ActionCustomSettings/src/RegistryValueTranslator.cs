using System;
using System.Linq;
using Melreren.AlvaDex;

namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// Converts a registry value (Int32 for DWord, Int64 for QWord, byte[] for Binary, string[] for
   /// MultiString, string otherwise) to the string it is stored as, to a display string, and back.
   /// </summary>
   public static class RegistryValueTranslator
   {
      public static string RegistryRepresentationToString(object value, string kind)
      {
         if (value == null) return "";
         switch (kind)
         {
            case "Binary": return Utilities.ByteArrayToString((byte[])value);
            case "MultiString": return string.Join(Constants.PSDelimiter.ToString(), (string[])value);
            default: return Convert.ToString(value);
         }
      }

      /// <summary>
      /// As the stored string, but a MultiString shows its strings one a line (multiLine) or
      /// separated by "; ".
      /// </summary>
      public static string RegistryRepresentationToDisplayString(object value, string kind, bool multiLine)
      {
         if (kind == "MultiString" && value != null)
            return string.Join(multiLine ? Environment.NewLine : "; ", (string[])value);
         return RegistryRepresentationToString(value, kind);
      }

      public static object StringToRegistryRepresentation(string stored, string kind)
      {
         stored = stored ?? "";
         switch (kind)
         {
            case "DWord": return stored.Length == 0 ? 0 : int.Parse(stored);
            case "QWord": return stored.Length == 0 ? 0L : long.Parse(stored);
            case "Binary": return Utilities.StringToByteArray(stored);
            case "MultiString": return stored.Split(Constants.PSDelimiter);
            default: return stored;
         }
      }
   }
}
