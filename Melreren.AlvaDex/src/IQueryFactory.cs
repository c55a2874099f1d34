using System.ComponentModel.Composition;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// Provides two CreateQuery methods.  We can specify whether our new IQuery object needs to be created from a 
    /// Metadata object or a QueryInfo object.
    /// </summary>
    public interface IQueryFactory
    {
        /// <summary>
        /// Gets the name of the Query object that this QueryFactory instance can create
        /// </summary>
        string QueryName { get; }

        /// <summary>
        /// Gets a short title for the query
        /// </summary>
        string QueryTitle { get; }

        /// <summary>
        /// Creates a IQuery object from a PsMetadata object
        /// </summary>
        /// <param name="parameterMetadata"></param>
        /// <returns></returns>
        IQuery CreateQuery(PsMetadata parameterMetadata);

        /// <summary>
        /// Creates a IQuery object from a QueryInfo object
        /// </summary>
        /// <param name="queryInfo"></param>
        /// <returns></returns>
        IQuery CreateQuery(QueryInfo queryInfo);
    }
}
