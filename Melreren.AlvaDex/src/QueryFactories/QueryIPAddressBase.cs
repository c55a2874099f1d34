namespace Melreren.AlvaDex.QueryFactories
{
    using System.Collections.Generic;

    /// <summary>
    /// Base of the queries: a metadata node named after the query, whose "Value" holds what the
    /// query tests, and the same pair as a QueryInfo on the wire.
    /// </summary>
    public abstract class QueryBase : IQuery
    {
        protected const string ValueName = "Value";

        protected string queryValue;

        public string QueryName { get; private set; }

        public abstract string QueryHelp { get; }

        public abstract string ValueHelp { get; }

        protected QueryBase(PsMetadata queryMetadata, string queryName)
        {
            QueryName = queryName;
            PopulateFromMetadata(queryMetadata);
        }

        protected QueryBase(QueryInfo info, string queryName)
        {
            QueryName = queryName;
            PopulateFromQueryInfo(info);
        }

        public abstract bool ApplyQuery(IList<PSConnection> connectionDetails);

        /// <summary>
        /// Called whenever the value is read in; subclasses parse it here.
        /// </summary>
        protected virtual void SetValue(string value)
        {
            queryValue = value;
        }

        public void PopulateFromMetadata(PsMetadata metadata)
        {
            SetValue(metadata[ValueName]);
        }

        public void PopulateFromQueryInfo(QueryInfo queryInfo)
        {
            SetValue(queryInfo.QueryValue);
        }

        public PsMetadata ToMetadata()
        {
            return ToMetadata(false);
        }

        public PsMetadata ToMetadata(bool withHelp)
        {
            PsMetadata metadata = new PsMetadata(QueryName, withHelp ? QueryHelp : null);
            metadata[ValueName] = queryValue;
            if (withHelp)
            {
                metadata.HelpNameValuePairs[ValueName] = ValueHelp;
            }
            return metadata;
        }

        public QueryInfo ToQueryInfo()
        {
            return new QueryInfo { QueryName = QueryName, QueryValue = queryValue };
        }
    }

    /// <summary>
    /// Base of the queries whose value is a list of IP addresses or ranges (see
    /// NetworkIPAddressCollection).
    /// </summary>
    public abstract class QueryIPAddressBase : QueryBase
    {
        protected NetworkIPAddressCollection testIPAddresses;

        /// <summary>
        /// Set when the value does not parse; a query in error never matches.
        /// </summary>
        protected bool error;

        protected QueryIPAddressBase(PsMetadata queryMetadata, string queryName) : base(queryMetadata, queryName)
        {
        }

        protected QueryIPAddressBase(QueryInfo info, string queryName) : base(info, queryName)
        {
        }

        protected override void SetValue(string value)
        {
            base.SetValue(value);
            testIPAddresses = new NetworkIPAddressCollection(value);
            error = testIPAddresses.ErrorMessage != null;
            if (error)
            {
                Utilities.LogError(string.Format("Invalid value \"{0}\" in {1}: {2}", value, QueryName, testIPAddresses.ErrorMessage));
            }
        }
    }
}
