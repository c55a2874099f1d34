/*
 * Holds one serializable description string and converts lists of these to and from a single
 * string joined by Constants.PSDelimiter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace Melreren.AlvaDex
{
    [DataContract()]
    public class CustomSetting
    {
        [DataMember()]
        public string Description;

        public static List<CustomSetting> ListFromString(string exclusionString)
        {
            List<CustomSetting> customSettings = new List<CustomSetting>();

            // exclusions are separated by the '\uFF00' character.
            if (!Utilities.IsEmpty(exclusionString))
            {
                // Split keeps empty pieces, so two adjacent delimiters yield an entry whose
                // Description is empty.
                foreach (string exclusionPathname in exclusionString.Split(Constants.PSDelimiter))
                {
                    CustomSetting newCustomSetting = new CustomSetting();
                    newCustomSetting.Description = exclusionPathname;
                    customSettings.Add(newCustomSetting);
                }
            }

            return customSettings;
        }

        public static string ListToString(IList<CustomSetting> exclusionsList)
        {
            StringBuilder sb = new StringBuilder("");
            for (int i = 0; i < exclusionsList.Count; i++)
            {
                // The delimiter goes only between entries. An empty list gives "", and
                // ListFromString turns "" back into an empty list, as it also does for a list
                // holding one empty description.
                if (i > 0)
                {
                    sb.Append(Constants.PSDelimiter);
                }
                sb.Append(exclusionsList[i].Description);
            }
            return sb.ToString();
        }

    }

}
