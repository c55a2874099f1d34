/*
 * Carries a user's name, SID and two directory paths as a data-contract object, and converts it to
 * and from a string dictionary keyed UserName, UserSid, UserDir and UserAppDir, so the two forms
 * round-trip.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melreren.AlvaDex
{
    [DataContract]
    public class UserInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Sid { get; set; }

        [DataMember]
        public string AppDir { get; set; }

        [DataMember]
        public string UserDir { get; set; }

        public UserInfo(string userName, string userSid, string userAppDir, string userDir)
        {
            Name = userName;
            Sid = userSid;
            AppDir = userAppDir;
            UserDir = userDir;
        }

        /// <summary>
        /// A key missing from the dictionary leaves its property null, and keys other than the four
        /// known ones are ignored.
        /// </summary>
        public UserInfo(IDictionary<string, string> dict)
        {
            if (dict.ContainsKey("UserName")) { Name = dict["UserName"]; }
            if (dict.ContainsKey("UserSid")) { Sid = dict["UserSid"]; }
            if (dict.ContainsKey("UserDir")) { UserDir = dict["UserDir"]; }
            if (dict.ContainsKey("UserAppDir")) { AppDir = dict["UserAppDir"]; }
        }

        public override string ToString()
        {
            return string.Format("User: {0}; SID: {1}; AppDir: {2}; UserDir: {3}", Name, Sid, AppDir, UserDir);
        }

        /// <summary>
        /// Every key is written even when its property is null, so the result always has four
        /// entries.
        /// </summary>
        public IDictionary<string, string> ToDictionary()
        {
            IDictionary<string, string> result = new Dictionary<string, string>();
            result["UserName"] = Name;
            result["UserSid"] = Sid;
            result["UserDir"] = UserDir;
            result["UserAppDir"] = AppDir;
            return result;
        }
    }
}
