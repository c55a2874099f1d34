/*
 * Profile query that matches when any current connection reports the configured DNS suffix. Both
 * sides are trimmed and compared case-insensitively, and a null connection suffix counts as empty.
 */
namespace Melreren.AlvaDex.Queries
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Melreren.AlvaDex.QueryFactories;

    public class QueryDnsSuffix : QueryBase
    {
        private const string queryHelp = "This node represents a query on the DNS suffix of the machine's connections. The name of its key must not be changed";
        private const string valueHelp = "The DNS suffix of a connection that is up, e.g. corp.example.com (not case-sensitive).";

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

        public QueryDnsSuffix(PsMetadata queryMetadata, string queryName) : base(queryMetadata, queryName)
        {
        }

        public QueryDnsSuffix(QueryInfo info, string queryName) : base(info, queryName)
        {
        }

        /// <summary>
        /// True when any of the connections has the configured DNS suffix. An empty value never
        /// matches.
        /// </summary>
        public override bool ApplyQuery(IList<PSConnection> connectionDetails)
        {
            // For example, the value " Corp.Example.com " matches a connection suffix of
            // "corp.example.com". A null value reads as empty.
            string suffix = (queryValue ?? "").Trim();
            // The emptiness check comes first, so a blank value can never match a connection whose
            // suffix is also blank.
            return !Utilities.IsEmpty(suffix) &&
                connectionDetails.Any(c => string.Equals((c.DnsSuffix ?? "").Trim(), suffix, StringComparison.OrdinalIgnoreCase));
        }
    }
}
