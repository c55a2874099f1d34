/*
 * Represents one action of a profile as a node in the profile tree and moves its data to and from
 * an ActionInfo record. The constructor either builds a new ActionInfo and lets the subclass fill
 * in defaults, or takes an existing one and lets the subclass read its properties from it.
 * ToActionInfo writes the subclass's properties back into the same record, adding ordinal, profile
 * and action GUIDs and the user flag. GetTabBodies gives the profile's tab and the tabs of its
 * actions. Static helpers prepare user-entered host names by removing a leading scheme and adding
 * a port.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using Melreren.AlvaDex;
using System.Text.RegularExpressions;

namespace Melreren.WPF.Controls.ProfileTreeControl
{
    public abstract class ActionViewModel : TreeNodeViewModel
    {
        private const string protocolPrefix = @"^\w+://";

        public abstract string ActionName { get; set; }
        public abstract bool AllowMultiple { get; }

        /// <summary>
        /// Subclass hook that runs while the base constructor is still running, before any subclass
        /// constructor body. It is called only for an existing ActionInfo, after ActionInfo,
        /// ActionGuid and IsUser are already set.
        /// </summary>
        protected abstract void SetPropertiesFromActionInfo();
        /// <summary>
        /// Called by ToActionInfo after the settings collection has been replaced, so subclasses
        /// write into an empty collection.
        /// </summary>
        protected abstract void UpdateActionInfoFromProperties();
        /// <summary>
        /// Runs from the base constructor for a new action, before ActionName is copied into the
        /// new ActionInfo, so it may set ActionName.
        /// </summary>
        protected abstract void SetDefaults();

        //===================== fields for all implementations ======================

        public ProfileViewModel Pvm { get; private set; }

        public string ProfileGuid { get; set; }
        public string ActionGuid { get; set; }

        public static readonly DependencyProperty IsUserProperty =
            DependencyProperty.Register("IsUser", typeof(bool), typeof(ActionViewModel));

        public ActionInfo ActionInfo { get; set; }

        public bool IsUser
        {
            get { return (bool)GetValue(IsUserProperty); }
            set { SetValue(IsUserProperty, value); }
        }

        public ActionViewModel(ProfileViewModel pvm, ActionInfo actionInfo)
        {
            Initialize(pvm, actionInfo);
        }

        private void Initialize(ProfileViewModel pvm, ActionInfo actionInfo)
        {
            Pvm = pvm;
            ProfileGuid = pvm.ID;
            IsEnabled = true;

            if (actionInfo == null)
            {
                // create new action info with defaults set
                ActionInfo = new ActionInfo(pvm.ID);
                SetDefaults();
                ActionInfo.ActionName = ActionName;
                // Actions that can appear more than once get a new GUID each. Single-instance
                // actions use an empty GUID.
                if (AllowMultiple)
                    ActionGuid = Guid.NewGuid().ToString();
                else
                    ActionGuid = "";
            }
            else
            {
                // this view model should have a corresponding XXXXInfo
                ActionInfo = actionInfo;
                ActionGuid = actionInfo.ActionGuid;
                IsUser = actionInfo.IsUserAction;
                SetPropertiesFromActionInfo();
            }
        }

        /// <summary>
        /// The profile's tab is index 0, followed by the tab of each action that has one. For
        /// example, if this action has the second action tab, the offset is 2. If this action has
        /// no tab, the offset stays 0 and points at the profile tab.
        /// </summary>
        public override Tuple<int, IList<TabBodyControl>> GetTabBodies()
        {
            IList<TabBodyControl> tabs = new List<TabBodyControl>() { Pvm.TabBody };
            int offsetToReturn = 0;

            int offset = 1;
            foreach (ActionViewModel action in Pvm.Actions.Where(a => a.TabBody != null))
            {
                if (action == this)
                {
                    offsetToReturn = offset;
                }

                tabs.Add(action.TabBody);
                ++offset;
            }

            return new Tuple<int, IList<TabBodyControl>>(offsetToReturn, tabs);
        }


        /// <summary>
        /// The profile GUID comes from Pvm.ProfileInfo.ID, not from the ProfileGuid property.
        /// </summary>
        public ActionInfo ToActionInfo(int ordinalToAssign)
        {
            // replace the current settings collection with an empty one
            ActionInfo._SettingsCollection = new SettingsCollection();

            UpdateActionInfoFromProperties();

            ActionInfo.Ordinal = ordinalToAssign;
            ActionInfo.ProfileGuid = Pvm.ProfileInfo.ID;
            ActionInfo.ActionGuid = ActionGuid;
            ActionInfo.IsUserAction = IsUser;

            return ActionInfo;
        }

        public void ExpandParent()
        {
            Pvm.IsExpanded = true;
        }

        /// <summary>
        /// Examines the two given strings. If the text is numeric and 
        /// greater than 0, appends ":" and the text to the end of the url.
        /// Otherwise, if the url is not blank, appends ":80"
        /// </summary>
        public static string CombineUrlAndPort(string url, string port)
        {
            string urlToSend = url;
            // The port must not be null, because it is trimmed before the empty check. Examples:
            // ("host", " 8080 ") gives "host:8080"; ("host", "0") or ("host", "abc") gives
            // "host:80"; ("", "abc") gives "". A blank url with a valid port still gives ":8080".
            string portNumberText = port.Trim();
            int portNum;
            if (!Utilities.IsEmpty(port) &&
                int.TryParse(portNumberText, out portNum) &&
                portNum > 0)
            {
                // note: TryParse works with trailing spaces
                urlToSend = url + ":" + portNumberText;
            }
            else if (!Utilities.IsEmpty(urlToSend))
            {
                urlToSend = url + ":80";
            }
            return urlToSend;
        }

        /// <summary>
        /// Remove protocol identifier from user entered URL.
        /// </summary>
        public static string RemoveProtocolPrefix(string inputUrl)
        {
            Regex protocolRegEx = new Regex(protocolPrefix, RegexOptions.IgnoreCase);
            string urlToReturn = inputUrl.Trim();

            try
            {
                MatchCollection matches = protocolRegEx.Matches(urlToReturn);
                // The ^ anchor lets only a leading scheme match, so at most one match is removed.
                if (matches.Count > 0)
                {
                    int protocolLength = matches[0].Length;
                    urlToReturn = urlToReturn.Substring(protocolLength);
                }
            }
            catch
            {
            }

            return urlToReturn;
        }
    }
}
