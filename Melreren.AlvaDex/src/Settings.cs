/*
 * Carries settings across the service boundary as one flat, serializable list of rows, each tagged
 * with the Collection it belongs to. AddDictionary appends a dictionary under one tag, and
 * GetDictionary filters those rows back out. CollectionToPsMetadata turns one collection into a
 * node named after its registry key, optionally with help text from SettingsHelp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Melreren.AlvaDex
{
    [System.Runtime.Serialization.DataContract]
    public class Settings
    {
        [System.Runtime.Serialization.DataMember]
        public IList<Tuple<int, string, string>> rows;
                
        public const int MaximumNumberOfSettings = 20;

        [System.Runtime.Serialization.DataMember]
        public int Count;

        /// <summary>
        /// Members take the default numbers 0, 1 and 2 in order, and those numbers are what rows
        /// carry, so reordering the members changes what existing rows mean.
        /// </summary>
        public enum Collection
        {
            WiFiSettings, ApplicationSettings, LocalSettings
        }

        /// <summary>
        /// Filled once by the static constructor. CollectionToPsMetadata and SettingsHelp both look
        /// up node names here.
        /// </summary>
        public static IDictionary<Collection, string> registryKeys = new Dictionary<Collection, string>();

        static Settings()
        {
            registryKeys[Collection.WiFiSettings] = Constants.WiFiKeyName;
            registryKeys[Collection.ApplicationSettings] = Constants.ApplicationSettingsKeyName;
            registryKeys[Collection.LocalSettings] = Constants.LocalSettingsKeyName;
        }

        public Settings()
        {
            rows = new List<Tuple<int, string, string>>();
        }

        public void AddDictionary(IDictionary<string, string> dict, Collection collection)
        {
            // Rows are only appended, so adding the same name twice keeps both rows, and
            // GetDictionary later keeps the value added last.
            foreach (KeyValuePair<string, string> pair in dict)
                rows.Add(new Tuple<int, string, string>((int)collection, pair.Key, pair.Value));
        }

        public IDictionary<string, string> GetDictionary(Collection role)
        {
            IDictionary<string, string> dict = new Dictionary<string, string>();
            foreach (Tuple<int, string, string> row in rows.Where(r => r.Item1 == (int)role))
                dict[row.Item2] = row.Item3;

            return dict;
        }

        public PsMetadata CollectionToPsMetadata(Collection collection, bool withHelp)
        {
            // Returns null both for a collection with no rows and when an error has been logged.
            PsMetadata retVal = null;

            try
            {
                IDictionary<string, string> dict = GetDictionary(collection);

                if(dict.Count > 0)
                {
                    retVal = new PsMetadata(registryKeys[collection], withHelp ? SettingsHelp.GetHelpText(collection, "") : null);
                    foreach (KeyValuePair<string, string> pair in dict)
                    {
                        retVal[pair.Key] = pair.Value;
                        if (withHelp)
                            retVal.HelpNameValuePairs[pair.Key] = SettingsHelp.GetHelpText(collection, pair.Key);
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.LogError("Error serializing settings collection to PsMetadata.", e);
            }
            return retVal;
        }
    }
}
