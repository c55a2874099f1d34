using System;
using Melreren.AlvaDex;
using System.Windows.Forms.Integration;

namespace Melreren.AlvaDexClient
{
    public sealed class MainWindowController
    {
        private static MainWindowController instance;
        private MainWindow mainWindow;
        public static MainWindowController Instance
        {
            get { return instance; }
        }

        internal string CurrentlyDisplayedProfileGuid { get; set; }
        internal string CurrentlyDisplayedActionName { get; set; }

        private MainWindowController()
        {

        }

        private void OpenWindow()
        {
            // A hidden or closed window is replaced rather than reused.
            if ((mainWindow != null) && (mainWindow.IsVisible) )
            {
                mainWindow.Activate();
                if (mainWindow.WindowState == System.Windows.WindowState.Minimized)
                {
                    mainWindow.WindowState = System.Windows.WindowState.Normal;
                }
            }
            else
            {
                // Profiles are fetched from the service before a new window is built, so it opens
                // with fresh data.
                ClientConfig.GetProfilesFromService();
                mainWindow = new MainWindow();
                // Lets the WPF window get keyboard input when opened modelessly from a Windows
                // Forms message loop.
                ElementHost.EnableModelessKeyboardInterop(mainWindow);
                mainWindow.Controller = this;
                mainWindow.Show();
            }
        }

        public void SetCurrentProfile(string guid)
        {
            // Requires a window opened through Launch first; mainWindow is null until then.
            mainWindow.SetCurrentProfile(guid);
        }

        /// <summary>
        /// Creates the single instance on first call; not guarded against concurrent callers.
        /// </summary>
        internal static void Launch()
        {
            if (instance == null)
            {
                instance = new MainWindowController();
            }
            instance.OpenWindow();
        }

        internal string RedetectNetwork()
        {
            string result = ClientConfig.OnlyConfig.CurrentProfileGuid;
            // Outside trial mode detection always runs; in trial mode it runs only while days
            // remain or on the last day (0), otherwise the current profile GUID is returned
            // unchanged.
            if (!Constants.TrialMode || (ClientConfig.OnlyConfig.TrialDaysRemaining >= 0)) //We have to put the first condition in because ClientConfig.OnlyConfig.TrialDaysRemaining will
            {                                                                               //be 0 if we are not in trial mode. It's >=0 to enable a trial profile for one more day.
                //Detection should go through.  Save the client config to get the files out to the service and cached to the client
                ClientConfig.SaveClientConfig(false, true);
                //First, if there is a profile that evaluates true, just show that one
                ProfileSummaryInfo evaldProfile = ClientConfig.EvaluateProfile();
                // With no profile evaluating true, the current profile stays the result.
                if (evaldProfile != null)
                {
                    result = evaldProfile.Guid;
                }
            }
            return result;
        }
        internal static SysTrayApp SysTrayApp { get; set; }
    }
}
