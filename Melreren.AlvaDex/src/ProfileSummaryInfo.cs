/*
 * Data contract types that carry a profile's identity and flags, and a list of such summaries with
 * the current profile's ID, through serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melreren.AlvaDex
{
    [DataContract]
    public class ProfileSummaryInfo
    {
        [DataMember]
        public string Guid;

        [DataMember]
        public bool IsUserProfile;

        [DataMember]
        public string Name;

        [DataMember]
        public bool IsCurrentProfile;

        [DataMember]
        public bool IsDefaultProfile;
    }

    [DataContract]
    public class ProfileSummaryCollection
    {
        [DataMember]
        public List<ProfileSummaryInfo> profiles;

        [DataMember]
        public string CurrentProfileId;

        /// <summary>
        /// Starts with an empty list so entries can be added at once; CurrentProfileId starts null.
        /// </summary>
        public ProfileSummaryCollection()
        {
            profiles = new List<ProfileSummaryInfo>();
        }
    }
}
