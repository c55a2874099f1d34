/*
 * Registry helpers that open a key under a hive in a chosen registry view and map a hive to its
 * root name as written in registry paths.
 */
using System;

using Microsoft.Win32;

using Melreren.AlvaDex;
using Melreren.WPF.Controls;


namespace Melreren.ActionCustomSettings
{
   public static class RegistryAccess
   {
      /// <summary>
      /// Returns the key opened for reading, or null on failure. The default view is the 32-bit
      /// one, so on 64-bit Windows, keys subject to redirection are read from that view. An empty
      /// path returns the base key itself. The caller owns the returned key and should dispose it.
      /// </summary>
      public static RegistryKey OpenRegistryKey(RegistryHive hive, string path,
                                                RegistryView registryView = RegistryView.Registry32)
      {
         RegistryKey rk = null;

         try
         {
            rk = RegistryKey.OpenBaseKey(hive, registryView);

            if (!Utilities.IsEmpty(path))
               rk = rk.OpenSubKey(path);
         }
         catch (Exception eOpenKey)
         {
            // Errors are logged with the hive's enum name, for example LocalMachine\SOFTWARE\X,
            // and null is returned.
            rk = null;
            Utilities.LogError(string.Format("ActionCustomSettings front-end error. Unable to open registry key {0}\\{1}",
                                             hive.ToString(), path),
                               eOpenKey);
         }

         return rk;
      }

      public static string ToRegistryPathString(this RegistryHive hive)
      {
         string rString = null;

         switch (hive)
         {
            // RegistryHive.PerformanceData doesn't correspond to a registry string path
            // so it is not handled by the front end.
            case RegistryHive.ClassesRoot:   rString = "HKEY_CLASSES_ROOT";   break;
            case RegistryHive.CurrentConfig: rString = "HKEY_CURRENT_CONFIG"; break;
            case RegistryHive.CurrentUser:   rString = "HKEY_CURRENT_USER";   break;
            case RegistryHive.LocalMachine:  rString = "HKEY_LOCAL_MACHINE";  break;
            case RegistryHive.Users:         rString = "HKEY_USERS";          break;
         }

         // Hives not listed, such as PerformanceData, yield null.
         return rString;
      }
   }
}
