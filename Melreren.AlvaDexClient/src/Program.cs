using System;
using System.Linq;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.AlvaDexClient
{
    /// <summary>
    /// The front end's start: the configuration and the login first, then design mode, the current
    /// profile and the settings, then the notification-area icon until Exit, and logout at the end.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// "/admin" on the command line asks for design mode; the service decides whether it is
        /// allowed.
        /// </summary>
        internal const string AdminModeArgument = "/admin";

        [STAThread]
        private static void Main(string[] args)
        {
            ClientConfig.CreateOnlyConfig();
            ClientConfig.AdminModeRequested = args.Any(a => a.Equals(AdminModeArgument, StringComparison.OrdinalIgnoreCase));
            ClientConfig.DesignMode = ClientConfig.AdminModeRequested && ClientConfig.AdminModeAllowed();
            MainTree.IsDesignMode = ClientConfig.DesignMode;
            ClientConfig.OnlyConfig.CurrentProfileGuid = ClientConfig.GetCurrentProfileGuidFromService();
            ClientConfig.GetSettingsFromService();

            System.Windows.Forms.Application.EnableVisualStyles();
            MainWindowController.SysTrayApp = new SysTrayApp();
            System.Windows.Forms.Application.Run(MainWindowController.SysTrayApp);

            ClientConfig.LogOutFromService();
        }
    }
}
