using System;
using System.Runtime.InteropServices;
using Melreren.WPF.Controls;

namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// Run in the user's session after the profile's actions: broadcasts WM_SETTINGCHANGE, so that
   /// running programs reread the settings the service has written.
   /// </summary>
   internal class ActionCustomSettingsDeferredAction : IDeferredAction
   {
      private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
      private const uint WM_SETTINGCHANGE = 0x001A;
      private const uint SMTO_ABORTIFHUNG = 0x0002;
      private const uint TimeoutMilliseconds = 5000;

      [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
      private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, UIntPtr wParam, IntPtr lParam,
                                                      uint flags, uint timeout, out UIntPtr result);

      public void PerformAction()
      {
         UIntPtr result;
         SendMessageTimeout(HWND_BROADCAST, WM_SETTINGCHANGE, UIntPtr.Zero, IntPtr.Zero,
                            SMTO_ABORTIFHUNG, TimeoutMilliseconds, out result);
      }
   }
}
