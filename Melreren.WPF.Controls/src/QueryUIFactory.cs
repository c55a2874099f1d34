/*
 * Keeps a fixed registry of the four query UI factories, keyed by query name and filled once by
 * the static constructor. AllQueryTypes lists each key with its title, and NewQueryViewModel uses
 * the same key to build a view model.
 */
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;
using System.Collections.Generic;

namespace Melreren.WPF.Controls
{
    internal static class QueryUIFactory
    {
        private static IDictionary<string, IQueryUIFactory > factories = new Dictionary<string, IQueryUIFactory>();
        static QueryUIFactory()
        {
            factories["QUERY.DnsSuffix"] = new QueryUIFactoryDnsSuffix();
            factories["QUERY.GatewayAddress"] = new QueryUIFactoryGatewayAddress();
            factories["QUERY.IpAddress"] = new QueryUIFactoryIpAddress();
            factories["QUERY.Ssid"] = new QueryUIFactorySsid();
        }

        public static IDictionary<string,string> AllQueryTypes()
        {
            // A new dictionary is built on each call, so callers can change it without touching
            // the registry.
            IDictionary<string,string> querytypes = new Dictionary<string, string>();
            foreach(KeyValuePair<string,IQueryUIFactory> kvp in factories)
            {
               querytypes[kvp.Key] = kvp.Value.QueryTitle;
            }
            return querytypes;
        }

        public static QueryViewModel NewQueryViewModel(string queryName, ProfileViewModel pvm, QueryInfo queryInfo = null)
        {
            QueryViewModel queryViewModel = null;
            IQueryUIFactory factory = null;
            factories.TryGetValue(queryName, out factory);
            // An unknown queryName leaves factory null and the method returns null; a null
            // queryName makes TryGetValue throw.
            if (factory != null)
            {
                queryViewModel = factory.CreateViewModel(pvm, queryInfo);
            }
            return queryViewModel;
        }
    }
}
