/*
 * Each factory pairs a fixed query name and display title with one query class, and builds that
 * query either from stored PsMetadata or from a QueryInfo received over the wire. Both paths pass
 * the factory's own QueryName into the query, so a query always carries its factory's name.
 */
namespace Melreren.AlvaDex.QueryFactories
{
    using Melreren.AlvaDex.Queries;

    public class QueryFactoryGatewayAddress : IQueryFactory
    {
        /// <summary>
        /// The same string is the QueryName of the matching client view model, which writes it into
        /// each QueryInfo it produces.
        /// </summary>
        public string QueryName { get { return "QUERY.GatewayAddress"; } }

        public string QueryTitle { get { return "Gateway Address"; } }

        public IQuery CreateQuery(PsMetadata parameterMetadata)
        {
            return new QueryGatewayAddress(parameterMetadata, QueryName);
        }

        /// <summary>
        /// The QueryInfo path is used for queries that arrive as name and value pairs rather than
        /// as metadata nodes.
        /// </summary>
        public IQuery CreateQuery(QueryInfo queryInfo)
        {
            return new QueryGatewayAddress(queryInfo, QueryName);
        }
    }

    public class QueryFactoryIpAddress : IQueryFactory
    {
        public string QueryName { get { return "QUERY.IpAddress"; } }

        public string QueryTitle { get { return "IP Address"; } }

        public IQuery CreateQuery(PsMetadata parameterMetadata)
        {
            return new QueryIpAddress(parameterMetadata, QueryName);
        }

        public IQuery CreateQuery(QueryInfo queryInfo)
        {
            return new QueryIpAddress(queryInfo, QueryName);
        }
    }

    public class QueryFactoryDnsSuffix : IQueryFactory
    {
        public string QueryName { get { return "QUERY.DnsSuffix"; } }

        public string QueryTitle { get { return "DNS Suffix"; } }

        public IQuery CreateQuery(PsMetadata parameterMetadata)
        {
            return new QueryDnsSuffix(parameterMetadata, QueryName);
        }

        public IQuery CreateQuery(QueryInfo queryInfo)
        {
            return new QueryDnsSuffix(queryInfo, QueryName);
        }
    }
}

namespace Melreren.AlvaDex
{
    using Melreren.AlvaDex.Queries;

    public class QueryFactorySsid : IQueryFactory
    {
        public string QueryName { get { return "QUERY.Ssid"; } }

        public string QueryTitle { get { return "Wireless SSID"; } }

        public IQuery CreateQuery(PsMetadata parameterMetadata)
        {
            return new QuerySsid(parameterMetadata, QueryName);
        }

        public IQuery CreateQuery(QueryInfo queryInfo)
        {
            return new QuerySsid(queryInfo, QueryName);
        }
    }
}
