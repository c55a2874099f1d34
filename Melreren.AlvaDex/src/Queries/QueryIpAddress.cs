/*
 * Decides whether the machine matches a configured IP address test. ApplyQuery walks the unicast
 * addresses of each connection and reports true as soon as one of them matches the test addresses
 * held in testIPAddresses. The help strings describe the query and its value format for whoever
 * edits it. Both constructors pass their arguments straight to the base.
 */
namespace Melreren.AlvaDex.Queries
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Net;
    using Melreren.AlvaDex.QueryFactories;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;

    public class QueryIpAddress : QueryIPAddressBase
    {
        private const string queryHelp = "This node represents a query on the machine's IP address/range or a collection of them. The name of its key must not be changed";
        private const string valueHelp = "The machine's IP address or a collection of addresses separated by semicolons. Use * wildcards as required or the / mask-length format.";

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

        public QueryIpAddress(PsMetadata queryMetadata, string queryName) : base(queryMetadata, queryName)
        {
        }

        public QueryIpAddress(QueryInfo info, string queryName) : base (info, queryName)
        {
        }

        public override bool ApplyQuery(IList<PSConnection> connectionDetails)
        {
            bool result = false;
            IPAddress machineAddress;

            // A missing test set, or one carrying an error message, sets the error flag. Because
            // the flag is ORed, once it is set the query answers false without looking at any
            // address.
            error |= (this.testIPAddresses == null || this.testIPAddresses.ErrorMessage != null);
            if (!error)
            {
                try
                {
                    // Each TakeWhile rereads the captured result before yielding an element, so
                    // both loops stop after the first match. An empty connection list returns
                    // false.
                    foreach (PSConnection connection in connectionDetails.TakeWhile(p => !result))
                    {
                        foreach (UnicastIPAddressInformation ipAddress in connection.UnicastAddresses.TakeWhile(a => !result))
                        {
                            machineAddress = ipAddress.Address;
                            if (testIPAddresses.Matches(machineAddress))
                            {
                                result = true;
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // The exception is logged and swallowed, and the result found so far, normally
                    // false, is returned.
                    Utilities.LogError("ERROR from the QueryIpAddress class.", err);
                }
            }
            return result;
        }
    }
}
