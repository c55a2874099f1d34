/*
 * Represents a network profile: queries that decide whether it matches the current connections,
 * and ordered actions that run when it does. A profile is built either from a wire ProfileInfo or
 * from a PsMetadata node, and the configuration's factory methods turn each child description into
 * a query or action object. It converts back to metadata, wire info or summaries. Applies is
 * checked against the connections, then PerformActions runs the actions by ordinal. The Queries
 * and Actions lists are created in Initialize and filled only by the constructors and
 * AddActionFromMetadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melreren.AlvaDex
{
    public class Profile
    {
        #region Properties

        public const string NewProfileName = "< New >";
        /// <summary>
        /// Key of the enabled flag in profile metadata, read by the metadata constructor and
        /// written by ToMetadata.
        /// </summary>
        public const string EnabledName = "Enabled";

        /// <summary>
        /// Keys of the name/value pairs in a profile's metadata node; the metadata constructor
        /// reads them and ToMetadata writes them back under the same names.
        /// </summary>
        const string OrdinalName = "Ordinal";
        const string ProfileNameName = "ProfileName";
        const string IsUserProfileName = "IsUserProfile";
        const string IsDefaultProfileName = "IsDefaultProfile";

        #region Help Texts

        /// <summary>
        /// ToMetadata attaches these to the node and its keys only when help is requested.
        /// </summary>
        const string ProfileHelp =
            "This node represents a profile. its GUID must match that " +
            "of its child actions and queries and must be unique";

        const string ProfileNameHelp =
            "This name/value pair represents the profile name. It " +
            "can be changed but should be unique";

        const string IsDefaultProfileHelp =
            "Only one profile, normally named \"Unknown network\" should have a value of \"1\". " +
            "All other profiles should have a value of \"0\".";

        const string OrdinalHelp =
            "Determines the order in which profiles are evaluated and displayed.";

        const string IsUserProfileHelp =
            "Must be set to \"0\".";

        const string EnabledHelp =
            "This must be set to \"1\" for the profile to load. If set to \"0\", the profile will be ignored.";

        #endregion

        public string ProfileName { get; private set; }
        public bool IsUserProfile { get; private set; }
        public bool IsDefaultProfile { get; private set; }
        /// <summary>
        /// Stays -1 when the metadata held no valid number; such a profile loads no actions or
        /// queries.
        /// </summary>
        public int Ordinal { get; internal set; }
        public string ID { get; private set; }
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Created empty by Initialize, which each constructor calls before adding to them.
        /// </summary>
        List<IQuery> Queries;
        List<PsAction> Actions;

        #endregion

        /// <summary>
        /// Builds a profile from its wire form, with IsEnabled always set true. Queries keep their
        /// given order, actions are created in ascending Ordinal, and any item the factory returns
        /// null for is dropped.
        /// </summary>
        public Profile(ProfileInfo info)
        {
            Initialize();

            ID = info.ID;
            ProfileName = info.ProfileName;
            IsEnabled = true;
            IsUserProfile = info.IsUserProfile;
            IsDefaultProfile = info.IsDefaultProfile;
            

            Ordinal = info.Ordinal;

            //-----------------------------

            IQuery query;

            foreach (var queryInfo in info.Queries)
            {
                query = Configuration.OnlyConfiguration.CreateQueryObject(queryInfo);
                if (query != null)
                {
                    Queries.Add(query);
                }
            }

            //------------------------------

            PsAction action;

            foreach (
                var actionInfo in info.Actions.OrderBy(
                        a => a.Ordinal
                    )
                )
            {
                action = Configuration.OnlyConfiguration.CreateActionObject(actionInfo);
                if (action != null)
                {
                    Actions.Add(action);
                }
            }
        }

        /// <summary>
        /// Builds a profile from a metadata node. Missing keys read as empty strings, so a missing
        /// Enabled key leaves the profile enabled and a missing IsDefaultProfile key makes it
        /// non-default.
        /// </summary>
        public Profile(string profileID,
                       PsMetadata profileMetadata,
                       Configuration activeConfiguration,
                       bool isUserProfile = false)
        {
            Initialize();

            ID = profileID;
            ProfileName = profileMetadata[ProfileNameName];
            IsDefaultProfile = profileMetadata[IsDefaultProfileName] == "1";

            string ordinalString = profileMetadata[OrdinalName];
            IsEnabled = profileMetadata[EnabledName] != "0";

            // Ordinal stays -1 when the value is empty or not an integer: "3" gives 3, while "abc"
            // gives -1 even though TryParse writes 0 to ordinal.
            int ordinal = -1;
            Ordinal = -1;

            if
                (
                    ordinalString != "" &&
                    int.TryParse(ordinalString, out ordinal)
                )
            {
                Ordinal = ordinal;
            }

            // A node with no ID gets a fresh GUID, so the ID later passed to each action's factory
            // call is never empty.
            if (Utilities.IsEmpty(ID))
            {
                ID = Guid.NewGuid().ToString();
            }

            IsUserProfile = isUserProfile;

            // Disabled profiles and those without a valid ordinal keep empty action and query
            // lists.
            if (Ordinal != -1 && IsEnabled)
            {
                string nodeName;
                PsMetadata nodeMetadata;
                IQuery query;

                foreach (var item in profileMetadata.GetChildren())
                {
                    nodeName = item.Key;
                    nodeMetadata = item.Value;

                    // Children are sorted by name prefix ignoring case, and those matching neither
                    // prefix are skipped. Actions go through AddActionFromMetadata, while queries
                    // are built by the passed-in configuration.
                    if (item.Key.StartsWith(Constants.ActionKeynamePrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        AddActionFromMetadata(nodeName, nodeMetadata);
                    }
                    else if (item.Key.StartsWith(Constants.QueryKeynamePrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        query = activeConfiguration.CreateQueryObject(item.Key, item.Value);
                        if (query != null)
                        {
                            Queries.Add(query);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The child name may carry an index after a "|": "Name|2" gives type name "Name" and index
        /// "2", and a name with no "|" gives index "". Only the first "|" splits. The action is
        /// kept only when the factory returns one and it is enabled.
        /// </summary>
        public void AddActionFromMetadata(string subnodeName, PsMetadata actionMetadata)
        {
            string actionIndex = "";
            int index = 0;

            if ((index = subnodeName.IndexOf("|")) != -1)
            {
                actionIndex = subnodeName.Substring(index + 1);
                subnodeName = subnodeName.Substring(0, index);
            }

            PsAction action =
                        Configuration.OnlyConfiguration.CreateActionObject(
                        subnodeName,
                        actionMetadata,
                        ID,
                        actionIndex
                    );

            if (action != null && action.IsEnabled)
            {
                Actions.Add(action);
            }
        }

        private void Initialize()
        {
            Queries = new List<IQuery>();
            Actions = new List<PsAction>();
        }

        /// <summary>
        /// Deferred over the live list: it is evaluated when enumerated, not when called.
        /// </summary>
        public IEnumerable<PsAction> GetUserActions()
        {
            return Actions.Where(a => a.IsUserAction);
        }

        public void RemoveUserActions()
        {
            Actions.RemoveAll(a => a.IsUserAction);
        }

        /// <summary>
        /// True when every query matches and there is at least one query, or always for the default
        /// profile. A query that throws counts as false and is logged; &amp;= does not
        /// short-circuit, so later queries still run. Example: true, throw, true gives false; a
        /// non-default profile with no queries gives false.
        /// </summary>
        public bool Applies(IList<PSConnection> connectionInfo)
        {
            bool status = true;

            foreach (IQuery query in Queries)
            {
                try
                {
                    status &= query.ApplyQuery(connectionInfo);
                }
                catch (Exception)
                {
                    status = false;
                    Utilities.LogError(
                        string.Format("Invalid query {0} in Profile {1}. Assigned a value of false.",
                                      query.QueryName,
                                      ProfileName)
                        );
                }
            }

            return (status && Queries.Count != 0) || IsDefaultProfile;
        }

        /// <summary>
        /// OrderBy is stable, so equal ordinals keep list order; an exception from one action stops
        /// the rest.
        /// </summary>
        public void PerformActions()
        {
            foreach (var action in Actions.OrderBy(a => a.Ordinal))
            {
                action.PerformAction();
            }
        }

        /// <summary>
        /// Writes a node named by the ID, with help text when withHelp is set. Only actions whose
        /// IsUserAction equals IsUserProfile are written, so a user profile stores its user actions
        /// and any other profile its non-user ones; all queries are written.
        /// </summary>
        public PsMetadata ToMetadata(bool withHelp)
        {
            PsMetadata profileMetadata;

            if (withHelp)
            {
                profileMetadata = new PsMetadata(ID, ProfileHelp);
                profileMetadata.HelpNameValuePairs[OrdinalName] = OrdinalHelp;
                profileMetadata.HelpNameValuePairs[ProfileNameName] = ProfileNameHelp;
                profileMetadata.HelpNameValuePairs[IsUserProfileName] = IsUserProfileHelp;
                profileMetadata.HelpNameValuePairs[IsDefaultProfileName] = IsDefaultProfileHelp;
                profileMetadata.HelpNameValuePairs[EnabledName] = EnabledHelp;
            }
            else
            {
                profileMetadata = new PsMetadata(ID, null);
            }

            // An unset ordinal is written as "-1", which the metadata constructor reads back as no
            // ordinal.
            profileMetadata[OrdinalName] = Ordinal.ToString();
            profileMetadata[ProfileNameName] = ProfileName;
            profileMetadata[IsUserProfileName] = IsUserProfile ? "1" : "0";
            profileMetadata[IsDefaultProfileName] = IsDefaultProfile ? "1" : "0";
            // A disabled profile is written back disabled; it carries no actions or queries.
            profileMetadata[EnabledName] = IsEnabled ? "1" : "0";

            foreach (var action in Actions.Where(a => a.IsUserAction == IsUserProfile))
            {
                profileMetadata.AddChild(action.ToMetadata(withHelp));
            }

            foreach (var query in Queries)
            {
                profileMetadata.AddChild(query.ToMetadata(withHelp));
            }

            return profileMetadata;
        }

        /// <summary>
        /// Compared by reference with the active profile, so only that exact object is reported
        /// current.
        /// </summary>
        public ProfileSummaryInfo GetProfileSummaryInfo()
        {
            ProfileSummaryInfo summaryInfo = new ProfileSummaryInfo();
            summaryInfo.Guid = ID;
            summaryInfo.Name = ProfileName;
            summaryInfo.IsCurrentProfile = this == Configuration.OnlyConfiguration.ActiveProfile;
            summaryInfo.IsUserProfile = IsUserProfile;
            summaryInfo.IsDefaultProfile = IsDefaultProfile;

            return summaryInfo;
        }

        #region Wire conversions

        /// <summary>
        /// Copies every action, user or not, and every query; the enabled flag is not set here.
        /// </summary>
        public ProfileInfo ToProfileInfo()
        {
            ProfileInfo result = new ProfileInfo();
            result.ProfileName = ProfileName;
            result.ID = ID;
            result.Ordinal = Ordinal;
            result.IsDefaultProfile = IsDefaultProfile;
            result.IsUserProfile = IsUserProfile;

            foreach (var action in Actions)
            {
                result.Actions.Add(action.ToActionInfo());
            }

            foreach (var query in Queries)
            {
                result.Queries.Add(query.ToQueryInfo());
            }

            return result;
        }

        public ProfileSummaryInfo ToSummaryInfo()
        {
            // IsCurrentProfile is left false here, unlike GetProfileSummaryInfo.
            ProfileSummaryInfo result = new ProfileSummaryInfo();
            result.Guid = ID;
            result.IsDefaultProfile = IsDefaultProfile;
            result.IsUserProfile = IsUserProfile;
            result.Name = ProfileName;

            return result;
        }

        #endregion


    }
}
