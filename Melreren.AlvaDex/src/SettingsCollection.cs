/*
 * Wraps a list of SerializableKeyValuePair so settings can cross the service contract, with
 * implicit conversions to and from Dictionary<string,string>. Converting to a dictionary keeps the
 * last value for a repeated key, while converting from one yields one pair per entry in the
 * dictionary's enumeration order.
 */
using System.Collections.Generic;

namespace Melreren.AlvaDex
{

    // For Windows service communications
    [System.Runtime.Serialization.DataContract]
    public class SettingsCollection
    {
        [System.Runtime.Serialization.DataMember]
        public IList<SerializableKeyValuePair> Settings;

        public SettingsCollection()
        {
            this.Settings = new List<SerializableKeyValuePair>();
        }

        public void Add(SerializableKeyValuePair pair)
        {
            this.Settings.Add(pair);
        }

        public IDictionary<string, string> ToDictionary()
        {
            IDictionary<string, string> dict = new Dictionary<string, string>();
            foreach (SerializableKeyValuePair pair in this.Settings)
            {
                dict[pair.Key] = pair.Value;
            }
            return dict;
        }

        public void Clear()
        {
            this.Settings.Clear();
        }

        /// <summary>
        /// Builds a new list holding the same entries, so adding to or clearing one collection
        /// leaves the other unchanged.
        /// </summary>
        public SettingsCollection Clone()
        {
            SettingsCollection list = new SettingsCollection();
            foreach (SerializableKeyValuePair p in this.Settings)
            {
                list.Add(p);
            }
            return list;
        }

        // Implicit conversion functions
        public static implicit operator Dictionary<string, string>(SettingsCollection collection)
        {
            // Gives the same mapping as ToDictionary, but as a concrete Dictionary, so a
            // SettingsCollection can be passed where a Dictionary is expected.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (SerializableKeyValuePair kvpair in collection.Settings)
            {
                dict[kvpair.Key] = kvpair.Value;
            }
            return dict;
        }

        public static implicit operator SettingsCollection(Dictionary<string, string> dict)
        {
            SettingsCollection collection = new SettingsCollection();
            foreach (KeyValuePair<string, string> p in dict)
            {
                collection.Settings.Add(new SerializableKeyValuePair(p.Key, p.Value));
            }
            return collection;
        }
    }
}
