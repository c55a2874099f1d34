/*
 * Decides whether any gateway on the machine's connections matches the configured address test,
 * which may be IPv4 or IPv6 with an optional mask length. ApplyQuery scans the gateway addresses
 * of each connection in turn and stops at the first match. The help strings and the two
 * pass-through constructors follow the same pattern as the unicast address query.
 */
namespace Melreren.AlvaDex.QueryFactories
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;

    public class QueryGatewayAddress : QueryIPAddressBase
    {
        private const string queryHelp = "This node represents a query on a Gateway IP address. The name of its key must not be changed";
        private const string valueHelp = "The Gateway IP address (V4 or V6) Can have an appended /MaskLength in either case";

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

        public QueryGatewayAddress(PsMetadata queryMetadata, string queryName) : base(queryMetadata, queryName)
        {
        }

        public QueryGatewayAddress(QueryInfo info, string queryName) : base (info, queryName)
        {
        }

        public override bool ApplyQuery(IList<PSConnection> connectionDetails)
        {
            bool result = false;
            IPAddress gatewayAddress;
            
            try
            {
                // Both TakeWhile predicates read the captured result, so once a gateway matches,
                // no further gateways or connections are enumerated. Connections with no gateways
                // contribute nothing.
                foreach (PSConnection connection in connectionDetails.TakeWhile(p => !result))
                {
                    foreach (GatewayIPAddressInformation gatewayIp in connection.GatewayAddresses.TakeWhile(a => !result))
                    {
                        gatewayAddress = gatewayIp.Address;
                        if (testIPAddresses.Matches(gatewayAddress))
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception is logged with its full text rather than rethrown, so callers only
                // see the result found so far, normally false.
                Utilities.LogError(string.Format("ERROR from the QueryGatewayAddress class. The exception was\r{0}", err.ToString()));
            }
            return result;
        }
    }
}
