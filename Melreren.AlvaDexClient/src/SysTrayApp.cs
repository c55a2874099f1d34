/*
 * Two pieces of state are shared through lastKnownProfileGuid. BuildMenu uses it to check the
 * current profile, and Heartbeat uses it to detect changes. The menu is rebuilt on each opening. A
 * profile click calls Heartbeat at once, without waiting for the timer. Because the field starts
 * as null, the first successful tick counts as a change, so the start profile's front-end actions
 * run too. ExitThreadCore stops the timer before removing the icon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;

namespace Melreren.AlvaDexClient
{
    /// <summary>
    /// The notification-area front end. Its menu opens the main window, lists the profiles (a click
    /// activates one) and exits. A heartbeat on the UI thread asks the service for the current
    /// profile; when it changes, the icon's tooltip, a balloon, the main window and the profile's
    /// front-end actions follow it.
    /// </summary>
    public sealed class SysTrayApp : ApplicationContext
    {
        /// <summary>
        /// Tooltip text is cut to this length before it is assigned to the icon.
        /// </summary>
        private const int NotifyIconTextMaxLength = 63;
        /// <summary>
        /// Balloon display time, in milliseconds.
        /// </summary>
        private const int BalloonTimeout = 3000;

        private readonly NotifyIcon trayIcon;
        private readonly Timer heartbeat;
        private string lastKnownProfileGuid;

        public SysTrayApp()
        {
            trayIcon = new NotifyIcon
            {
                Icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location),
                Text = "AlvaDex",
                ContextMenuStrip = new ContextMenuStrip(),
                Visible = true
            };
            // Rebuilding on every opening keeps the profile list and its check mark current.
            trayIcon.ContextMenuStrip.Opening += (s, e) => { BuildMenu(); e.Cancel = false; };
            trayIcon.DoubleClick += (s, e) => OpenMainWindow();

            heartbeat = new Timer { Interval = ClientConfig.HeartbeatInterval };
            heartbeat.Tick += (s, e) => Heartbeat();
            heartbeat.Start();
        }

        /// <summary>
        /// Opens the main window in design mode, or when the EnableShowDesigner policy allows it.
        /// </summary>
        private static void OpenMainWindow()
        {
            if (ClientConfig.DesignMode || ClientConfig.OnlyConfig.EnableShowDesigner)
                MainWindowController.Launch();
        }

        private void BuildMenu()
        {
            ToolStripItemCollection items = trayIcon.ContextMenuStrip.Items;
            items.Clear();
            items.Add("Open AlvaDex", null, (s, e) => OpenMainWindow());
            items.Add(new ToolStripSeparator());
            ProfileSummaryCollection summary = ClientConfig.GetProfilesSummaryCollection();
            if (summary != null)
            {
                foreach (ProfileSummaryInfo profile in summary.profiles)
                {
                    // A per-iteration copy, so each item's click handler activates its own
                    // profile.
                    string guid = profile.Guid;
                    var item = new ToolStripMenuItem(profile.Name) { Checked = guid == lastKnownProfileGuid };
                    item.Click += (s, e) => { ClientConfig.SetProfile(guid); Heartbeat(); };
                    items.Add(item);
                }
                items.Add(new ToolStripSeparator());
            }
            items.Add("Exit", null, (s, e) => ExitThread());
        }

        private void Heartbeat()
        {
            try
            {
                string guid = ClientConfig.GetCurrentProfileGuidFromService();
                // A null or unchanged GUID does nothing.
                if (guid == null || guid == lastKnownProfileGuid)
                    return;
                ProfileInfo profile = ClientConfig.GetCurrentProfileInfoFromService();
                if (profile == null)
                    return;
                // The GUID is stored only after the profile info arrives. If that fetch fails, the
                // next tick tries again.
                lastKnownProfileGuid = guid;
                ClientConfig.OnlyConfig.CurrentProfileGuid = guid;

                string text = "AlvaDex: " + profile.ProfileName;
                // For example, a 70-character name gives a 79-character text, which is cut to its
                // first 63 characters.
                trayIcon.Text = text.Length > NotifyIconTextMaxLength ? text.Substring(0, NotifyIconTextMaxLength) : text;
                if (ClientConfig.OnlyConfig.ShowBalloonNotifications)
                    trayIcon.ShowBalloonTip(BalloonTimeout, "Network profile changed", profile.ProfileName, ToolTipIcon.Info);
                if (MainWindowController.Instance != null)
                    MainWindowController.Instance.SetCurrentProfile(guid);
                RunFrontEndActions(profile, profile.Actions);
            }
            catch (Exception ex)
            {
                // Catching here keeps the timer running after a failed service call.
                Utilities.LogError("FRONT END ERROR in the heartbeat.", ex);
            }
        }

        /// <summary>
        /// Runs the user-session part of each action in order, then the deferred actions they
        /// return, once all have run.
        /// </summary>
        internal static void RunFrontEndActions(ProfileInfo profile, IEnumerable<ActionInfo> actions)
        {
            var deferredActions = new List<IDeferredAction>();
            foreach (ActionInfo action in actions.OrderBy(a => a.Ordinal))
            {
                FrontEndAction frontEndAction = ActionUIFactory.GetFrontEndAction(profile, action);
                // An action without a front-end part yields no deferred work.
                IDeferredAction deferred = frontEndAction == null ? null : frontEndAction.PerformAction();
                if (deferred != null)
                    deferredActions.Add(deferred);
            }
            foreach (IDeferredAction deferred in deferredActions)
                deferred.PerformAction();
        }

        protected override void ExitThreadCore()
        {
            // The timer stops first, so no tick reaches the icon once it is disposed.
            heartbeat.Stop();
            trayIcon.Visible = false;
            trayIcon.Dispose();
            base.ExitThreadCore();
        }
    }
}
