using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// Wire form of a whole profile, with its actions and queries, sent between the service and
    /// the front end.
    /// </summary>
    [DataContract]
    public class ProfileInfo
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string ProfileName { get; set; }

        [DataMember]
        public int Ordinal { get; set; }

        [DataMember]
        public bool IsDefaultProfile { get; set; }

        [DataMember]
        public bool IsUserProfile { get; set; }

        [DataMember]
        public List<ActionInfo> Actions { get; set; }

        [DataMember]
        public List<QueryInfo> Queries { get; set; }

        public ProfileInfo() : this(hasActions: true, hasQueries: true)
        {
        }

        /// <summary>
        /// A new profile gets a fresh GUID as its ID; callers that copy a profile overwrite it.
        /// </summary>
        public ProfileInfo(bool hasActions, bool hasQueries)
        {
            ID = Guid.NewGuid().ToString();
            if (hasActions) Actions = new List<ActionInfo>();
            if (hasQueries) Queries = new List<QueryInfo>();
        }
    }

    /// <summary>
    /// Wire form of one query: its name (e.g. "QUERY.IpAddress") and the value it tests.
    /// </summary>
    [DataContract]
    public class QueryInfo
    {
        [DataMember]
        public string QueryName { get; set; }

        [DataMember]
        public string QueryValue { get; set; }
    }

    /// <summary>
    /// Wire form of a list of whole profiles.
    /// </summary>
    [DataContract]
    public class ProfileCollection
    {
        [DataMember]
        public List<ProfileInfo> Profiles { get; set; }

        public ProfileCollection()
        {
            Profiles = new List<ProfileInfo>();
        }
    }
}
