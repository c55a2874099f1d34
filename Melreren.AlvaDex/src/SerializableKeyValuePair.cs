using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// A key/value pair in a form that the data contract serializer can send.
    /// </summary>
    [DataContract]
    public class SerializableKeyValuePair
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }

        public SerializableKeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        // define an implicit cast operator for creating one of these puppies from a
        // KeyValuePair<string,string>
        static public implicit operator SerializableKeyValuePair(KeyValuePair<string, string> kvp)
        {
            return new SerializableKeyValuePair(kvp.Key, kvp.Value);
        }
    }
}
