using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// ActionInfo encapsulates all the data associated with an action - what to do to a check box when an intercepted event occurs
    /// </summary>
    [DataContract()]
    public class ActionInfo {

        /// <summary>
        /// The common name of the action (e.g. Set to Off).  Never appears as part of an indicator within the SettingsCollection.
        /// </summary>
        [DataMember()]
        public string ActionName { get; set; }


        // This stores a dictionary of the settings associcated with this action.
        [DataMember()]
        public SettingsCollection _SettingsCollection { get; set; }

        /// <summary>
        /// The guid of the profile that owns this action.
        /// </summary>
        [DataMember()]
        public string ProfileGuid { get; set; }

        /// <summary>
        /// If this action was loaded from a profile file, this the unique guid associated with this ActionInfo.
        /// </summary>
        [DataMember()]
        public string ActionGuid { get; set; }

        /// <summary>
        /// True if the action was defined by the user - false if defined as part of the profile used with this file.
        /// </summary>
        [DataMember()]
        public bool IsUserAction { get; set; }

        /// <summary>
        /// The order to display the checkboxes in.
        /// </summary>
        [DataMember()]
        public int Ordinal { get; set; }

        /// <summary>
        /// Gets or sets individual properties within the settings dictionary.  If the property is not set, an empty string is returned.  This is 
        /// easier and more efficient than having to search throug the entire dictionary for the expected data.
        /// </summary>
        /// <param name="index">The name of the property to get or set.</param>
        /// <returns>The value of the property - or an empty string '' if the property is not set.</returns>
        [IgnoreDataMember()]
        public string this[string index]
        {
            // Returns an empty string both when the key is absent and when it is stored with an
            // empty value, so callers cannot tell the two apart.
            get
            {
                string result = "";
                // The lookup is a linear scan that stops at the first match, so if a key somehow
                // appears twice only the first entry is ever read.
                SerializableKeyValuePair kvPair = _SettingsCollection.Settings.FirstOrDefault(p => p.Key == index);

                if (kvPair != null)
                {
                    result = kvPair.Value;
                }

                return result;
            }
            set
            {
                // Keys are compared with ordinal equality, so "Name" and "name" are stored as two
                // separate settings.
                SerializableKeyValuePair kvPair = _SettingsCollection.Settings.FirstOrDefault(p => p.Key == index);

                if (kvPair != null)
                {
                    kvPair.Value = value;
                }
                else
                {
                    // A missing key is appended instead of replaced, which keeps each key unique
                    // when every write goes through this indexer.
                    _SettingsCollection.Settings.Add(new SerializableKeyValuePair(index, value));
                }
            }
        }

        /// <summary>
        /// Create an instance of ActionInfo with a new settings collection.
        /// </summary>
        /// <param name="profileGuid">The profile that owns the new instance of ActionInfo.</param>
        public ActionInfo(string profileGuid)
        {
            // Created before anything else so the indexer never finds a null collection, even when
            // the serializer uses the private constructor.
            _SettingsCollection = new SettingsCollection();

            // A null or empty guid leaves ProfileGuid unset rather than storing an empty string.
            if (!Utilities.IsEmpty(profileGuid))
            {
                ProfileGuid = profileGuid;
            }
        }

        
        /// <summary>
        /// Private constructor for loading from the serializer.
        /// </summary>
        private ActionInfo()
            : this(null)
        {
            
        }
        
        /// <summary>
        /// Returns a copy of this ActionInfo.
        /// </summary>
        public ActionInfo Clone()
        {
            // The settings collection is cloned rather than shared, so edits to the copy's
            // settings do not reach this instance.
            return new ActionInfo { 
                ProfileGuid = ProfileGuid, ActionGuid = ActionGuid, IsUserAction = IsUserAction, ActionName = ActionName, 
                Ordinal = Ordinal,
                _SettingsCollection = this._SettingsCollection.Clone() 
            };
        }
        /// <summary>
        /// Builds a multi-line, indented dump of the action name, owning profile and non-check-box
        /// settings for logging.
        /// </summary>
        internal string ToLogString()
        {
            string CRLF = Environment.NewLine;

            StringBuilder sb = new StringBuilder(string.Format("    ACTION: {0}{1}", ActionName, CRLF));

            sb.Append(string.Format("       ProfileGuid: {0}{1}", ProfileGuid, CRLF));

            sb.Append(string.Format("       SETTINGS{0}", CRLF));
            // Keys beginning "chk" in any case are left out and the rest are sorted by key.
            foreach (SerializableKeyValuePair settingNVPair in _SettingsCollection.Settings.Where(s => !s.Key.StartsWith("chk", StringComparison.OrdinalIgnoreCase)).OrderBy(s => s.Key))
            {
                sb.Append(string.Format("         {0} : {1}{2}", settingNVPair.Key, settingNVPair.Value, CRLF));
            }

            return sb.ToString();
        }
    }

}
