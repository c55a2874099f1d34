using System;
using System.Linq;
using System.Xml.Serialization;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// A base class which represents a Policy Server Action of any ActionType
    /// This generally involves representing metadata and a file (or db) action.
    /// </summary>
    public abstract class PsAction
    {
        protected const string OrdinalKeyName = "Ordinal";
        protected const string OrdinalHelp = "This is the ordinal in display and execution order of this action.";
        protected const string EnabledKeyName = "Enabled";
        protected const string EnabledHelp = "If this value is set to \"0\", this action will  be ignored";
        protected const string IsUserActionKeyName = "IsUserAction";
        protected const string IsUserActionHelp = "This is set to true if the action was defined by a user.";
        
        /// <summary>
        /// Names the derived policy.
        /// </summary>
        //
        // It is also used as the name of the metadata section for this action.
        //
        public abstract string ActionName { get; }

        /// <summary>
        /// subclasses should provide help strings describing their values.
        /// </summary>
        /// <returns></returns>
        protected abstract string HelpString { get; }
        
        /// <summary>
        /// Read the values for this action from the metadata
        /// </summary>
        protected abstract void PopulateFromMetadata(PsMetadata metadata);

        /// <summary>
        /// Write xml and help meta data for this action. If help is not needed, specify false for better performance
        /// </summary>
        /// <param name="withHelp"></param>
        /// <param name="metadata"></param>
        protected abstract void AddToMetadata(bool withHelp, PsMetadata metadata);

        /// <summary>
        /// Do what this action does
        /// </summary>
        public abstract void PerformAction();

        /// <summary>
        /// GUID of the profile this action belongs to.
        /// </summary>
        public string ProfileGuid { get; set; }

        /// <summary>
        /// GUID identifying this action.
        /// </summary>
        public string ActionGuid { get; set; }

        /// <summary>
        /// Action profiles created by the user - the ability to delete the action and the profile is
        /// provided..
        /// </summary>
        public bool IsUserAction { get; set; }

        /// <summary>
        /// The display order of the action.
        /// key is "Ordinal"
        /// </summary>
        public int Ordinal { get; set; }

        /// <summary>
        /// Whether to import the action or not..
        /// key is "Enabled"
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Allow action types that permit multiple instances to permit it based on
        /// their properties.
        /// </summary>
        protected abstract bool AllowMultipleInstances { get; }

        /// <summary>
        /// Initialize from an action info structure
        /// </summary>
        /// <param name="info"></param>
        public PsAction(ActionInfo info)
        {
            Ordinal = info.Ordinal;
            ActionGuid = info.ActionGuid;
            IsUserAction = info.IsUserAction;
            IsEnabled = true;
            // The subclass hook runs inside the base constructor, before any derived constructor
            // body has set its own fields.
            PopulateFromActionInfo(info);
        }

        /// <summary>
        /// Initialize the derived action from a metadata class with values, and
        /// an extra guid used as an identifier
        /// </summary>
        /// <param name="actionMetadata"></param>
        /// <param name="profileGuid"></param>
        public PsAction(PsMetadata actionMetadata, string profileGuid, string actionGuid)
        {
            // When the action is disabled only these header values are read, and subclass fields
            // keep their defaults.
            this.ActionGuid = actionGuid;
            this.ProfileGuid = profileGuid;
            int ordinal = 0;
            // A missing or non-numeric ordinal becomes 0.
            int.TryParse(actionMetadata[OrdinalKeyName], out ordinal);
            Ordinal = ordinal;
            // Any value other than "0", including a missing key, means enabled, so older sections
            // without the key still load.
            IsEnabled = actionMetadata[EnabledKeyName] != "0";
            // Only the exact value "1" marks a user action; anything else is read as false.
            IsUserAction = actionMetadata[IsUserActionKeyName] == "1";
            if (this.IsEnabled)
                PopulateFromMetadata(actionMetadata);
        }

        /// <summary>
        /// Initialize a collection section for each action.
        /// </summary>
        /// <param name="withHelp">Normally true except for when we use metadata to represent UI state</param>
        public PsMetadata ToMetadata(bool withHelp)
        {
            string sectionName = ActionName;
            // Types that allow several instances add the action GUID to the section name so each
            // instance gets its own section.
            if (AllowMultipleInstances)
                sectionName = sectionName + "|" + ActionGuid;
            PsMetadata metadata = withHelp ? new PsMetadata(sectionName, HelpString) : new PsMetadata(sectionName, null);

            // The base class will write all the header information
            metadata[IsUserActionKeyName] = this.IsUserAction ? "1" : "0";
            metadata[OrdinalKeyName] = this.Ordinal.ToString();
            metadata[EnabledKeyName] = this.IsEnabled ? "1" : "0";
            
            if (withHelp)
            {
                metadata.HelpNameValuePairs[IsUserActionKeyName] = IsUserActionHelp;
                metadata.HelpNameValuePairs[OrdinalKeyName] = OrdinalHelp;
                metadata.HelpNameValuePairs[EnabledKeyName] = EnabledHelp;
            }
           
            // Subclass values are added after the base header keys.
            AddToMetadata(withHelp, metadata);
            return metadata;
        }

        /// <summary>
        /// Implement in subclasses.
        /// </summary>
        /// <param name="actionInfo"></param>
        protected abstract void PopulateFromActionInfo(ActionInfo actionInfo);

        /// <summary>
        /// Implement in subclasses
        /// </summary>
        /// <param name="actionInfo"></param>
        protected abstract ActionInfo PopulateActionInfo(ActionInfo actionInfo);

        public ActionInfo ToActionInfo()
        {
            // The profile GUID goes to the constructor; the other shared fields are copied before
            // the subclass fills in its own fields.
            ActionInfo toReturn = new ActionInfo(this.ProfileGuid);
            toReturn.ActionGuid = this.ActionGuid;
            toReturn.ActionName = this.ActionName;
            toReturn.Ordinal = this.Ordinal;
            toReturn.IsUserAction = this.IsUserAction;
            return PopulateActionInfo(toReturn);
        }
    }
}
