using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// Query type that checks and evaluates the metadata of one query.
    /// </summary>
    internal interface IPSQueryType
    {
        string Name { get; set; }

        string Guid { get; set; }
        string Mask { get; set; }

        string Regex { get; set; }

        string HelpText { get; set; }

        /// <summary>
        /// Returns a string describing the check result for the given metadata.
        /// </summary>
        string Validate(PsMetadata metadata);

        /// <summary>
        /// Tests the current network status against the query's metadata.
        /// </summary>
        bool Evaluate(INetworkStatus networkStatus, PsMetadata metadata);
    }

    internal interface IPSQuery
    {
        IPSQueryType QueryType { get; set; }
        PsMetadata Metadata { get; set; }
        bool Evaluate(INetworkStatus status);

    }

    /// <summary>
    /// Network status handed to IPSQueryType and IPSQuery.
    /// </summary>
    internal interface INetworkStatus
    {
    }

    /// <summary>
    /// IQuery defines operations available for the Query object.
    /// </summary>
    public interface IQuery
    {
        /// <summary>
        /// Gets the name of a query
        /// </summary>
        string QueryName { get; }

        /// <summary>
        /// Outputs Query as metadata, with or without help descriptions of query types.
        /// </summary>
        /// <returns></returns>
        PsMetadata ToMetadata();
        /// <summary>
        /// With help, the output also carries help descriptions of the query types for editors.
        /// </summary>
        PsMetadata ToMetadata(bool withHelp);

        /// <summary>
        /// Applies query to a list of connections
        /// </summary>
        /// <param name="connectionDetails">Connections specified as a list of PSConnection objects</param>
        /// <returns>True or False</returns>
        bool ApplyQuery(IList<PSConnection> connectionDetails);

        /// <summary>
        /// Populates the query from a PsMetadata object
        /// </summary>
        /// <param name="metadata"></param>
        void PopulateFromMetadata(PsMetadata metadata);

        /// <summary>
        /// Populates the query from a QueryInfo object
        /// </summary>
        /// <param name="queryInfo"></param>
        void PopulateFromQueryInfo(QueryInfo queryInfo);

        /// <summary>
        /// Outputs useful data for serialising
        /// </summary>
        /// <returns>A QueryInfo object</returns>
        QueryInfo ToQueryInfo();
    }
}
