/*
 * A tree node of string name/value pairs with optional help per key and per node, plus named
 * children. Profiles, actions and queries write themselves into this form through ToMetadata, and
 * the metadata profile constructor reads it back.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Melreren.AlvaDex
{
    public class PsMetadata
    {
        public string Name { get; private set; }
        /// <summary>
        /// Value keys compare with case, unlike child names.
        /// </summary>
        private IDictionary<string, string> nameValuePairs;
        public IDictionary<string, string> HelpNameValuePairs;
        public string HelpString { get; set; }
        private IDictionary<string, PsMetadata> children;

        #region Constructors

        public PsMetadata(string name = "", string helpString = null)
        {
            Name = name;
            nameValuePairs = new Dictionary<string, string>();
            children = new Dictionary<string, PsMetadata>(StringComparer.OrdinalIgnoreCase);
            HelpNameValuePairs = new Dictionary<string, string>();
            HelpString = helpString;
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Reading never fails: a missing key or a stored null both give "", so callers can compare
        /// with "1" or "0" directly. Setting overwrites any earlier value.
        /// </summary>
        public string this[string index]
        {
            get
            {
                string result;

                if (!nameValuePairs.TryGetValue(index, out result))
                {
                    result = "";
                }

                if (result == null)
                {
                    result = "";
                }

                return result;
            }

            set
            {
                nameValuePairs[index] = value;
            }
        }

        public void AddChild(PsMetadata childNode)
        {
            // Children are keyed by name without case (registry key names), so adding a second child with the same name replaces the
            // first.
            children[childNode.Name] = childNode;
        }

        /// <summary>
        /// Returns null when no child has that name, compared without case.
        /// </summary>
        public PsMetadata GetChild(string name)
        {
            PsMetadata result;

            if (!children.TryGetValue(name, out result))
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Returns the live dictionary, as GetNameValuePairs does, so changes by the caller alter
        /// this node.
        /// </summary>
        public IDictionary<string, PsMetadata> GetChildren()
        {
            return children;
        }

        public IDictionary<string, string> GetNameValuePairs()
        {
            return nameValuePairs;
        }

        /// <summary>
        /// Pairs each value with its help, or "" when the key has none; help for keys with no value
        /// is left out, and a null value stays null.
        /// </summary>
        public IDictionary<string, Tuple<string, string>> GetNameValuePairsWithHelp()
        {
            IDictionary<string, Tuple<string, string>> result = new Dictionary<string, Tuple<string, string>>();

            string key, value, help;

            foreach (KeyValuePair<string, string> pair in nameValuePairs)
            {
                key = pair.Key;
                value = pair.Value;
                help = "";

                if (!HelpNameValuePairs.TryGetValue(key, out help))
                {
                    help = "";
                }

                result[key] = new Tuple<string,string>(value, help);
            }

            return result;
        }

        #endregion

    }
}
