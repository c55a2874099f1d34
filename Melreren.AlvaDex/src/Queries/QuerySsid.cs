/*
 * Profile query that matches when the Wi-Fi network WiFiSwitcher reports as connected has exactly
 * the configured SSID. It ignores the connection list it is given.
 */
namespace Melreren.AlvaDex.Queries
{
    using System.Collections.Generic;
    using Melreren.AlvaDex.QueryFactories;

    public class QuerySsid : QueryBase
    {
        private const string queryHelp = "This node represents a query on the SSID of the connected wireless network. The name of its key must not be changed";
        private const string valueHelp = "The SSID of the wireless network the machine is connected to (case-sensitive).";

        public override string QueryHelp
        {
            get
            {
                return queryHelp;
            }
        }

        public override string ValueHelp
        {
            get
            {
                return valueHelp;
            }
        }

        public QuerySsid(PsMetadata queryMetadata, string queryName) : base(queryMetadata, queryName)
        {
        }

        public QuerySsid(QueryInfo info, string queryName) : base(info, queryName)
        {
        }

        /// <summary>
        /// The connected SSID is asked of the Wi-Fi interfaces. An empty value never matches.
        /// </summary>
        public override bool ApplyQuery(IList<PSConnection> connectionDetails)
        {
            // == is an ordinal, case-sensitive comparison with no trimming. Because the emptiness
            // check short-circuits, WiFiSwitcher is not asked at all when no SSID is configured.
            return !Utilities.IsEmpty(queryValue) && queryValue == WiFiSwitcher.GetCurrentlyConnectedWifi();
        }
    }
}
