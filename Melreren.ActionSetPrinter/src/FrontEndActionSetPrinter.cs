/*
 * Applies the set-printer action at run time. PerformAction reads the printer name saved under
 * PrinterKeyName from the ActionInfo. When Utilities.IsEmpty reports it non-empty, PerformAction
 * calls winspool's SetDefaultPrinter to make it the default printer. Any exception from that call
 * is caught and ignored, and null is returned as the deferred action in every case.
 */
using System;
using Melreren.WPF.Controls;
using Melreren.AlvaDex;
using System.Runtime.InteropServices;

namespace Melreren.ActionSetPrinter
{
    class FrontEndActionSetPrinter : FrontEndAction
    {
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessageTimeout(
            IntPtr hWnd,
            uint Msg,
            UIntPtr wParam,
            string lParam,
            SendMessageTimeoutFlags fuFlags,
            uint uTimeout,
            out UIntPtr lpdwResult);

        ProfileInfo profileInfo;
        ActionInfo actionInfo;

        public FrontEndActionSetPrinter(ActionInfo actionInfo, ProfileInfo profileInfo)
            : base(actionInfo, profileInfo)
        {
            this.profileInfo = profileInfo;
            this.actionInfo = actionInfo;
        }

        public override IDeferredAction PerformAction()
        {
            string printerName = actionInfo[ActionSetPrinter.PrinterKeyName];
            // The view model stores an empty name when no printers are installed. Skipping it here
            // leaves the current default printer as it is.
            if (!Utilities.IsEmpty(printerName))
            {
                try
                {
                    ActionSetPrinter.Printers.SetDefaultPrinter(printerName);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
    }
}
