/*
 * Query view models keep the value in a dependency property for binding, while subclasses fix the
 * query name and title. ToQueryInfo packs the name and value for the service. The name strings are
 * the same as those of the service's query factories. Address queries are checked with
 * NetworkIPAddressCollection, the same parser the service's address queries use.
 */
using System.Windows;
using Melreren.AlvaDex;

namespace Melreren.WPF.Controls.ProfileTreeControl
{
    /// <summary>
    /// One query of a profile as its editor shows it. A null QueryInfo gives a new, empty query.
    /// </summary>
    public abstract class QueryViewModel : DependencyObject
    {
        public static readonly DependencyProperty QueryValueProperty =
            DependencyProperty.Register(nameof(QueryValue), typeof(string), typeof(QueryViewModel));

        public ProfileViewModel Pvm { get; private set; }
        public abstract string QueryName { get; }
        public abstract string QueryTitle { get; }
        public string QueryValue { get { return (string)GetValue(QueryValueProperty); } set { SetValue(QueryValueProperty, value); } }

        protected QueryViewModel(ProfileViewModel pvm, QueryInfo queryInfo)
        {
            Pvm = pvm;
            // A new query starts with an empty string, so QueryValue is never null after
            // construction.
            QueryValue = queryInfo == null ? "" : queryInfo.QueryValue;
        }

        /// <summary>
        /// Checks the value when it changed; shows what is wrong and returns false.
        /// </summary>
        public virtual bool Validate(bool changed)
        {
            // The base accepts any value, and only address queries override this.
            return true;
        }

        public QueryInfo ToQueryInfo()
        {
            return new QueryInfo { QueryName = QueryName, QueryValue = QueryValue };
        }
    }

    /// <summary>
    /// Base of the queries whose value is a list of addresses, checked as the service parses it.
    /// </summary>
    public abstract class QueryAddressViewModel : QueryViewModel
    {
        protected QueryAddressViewModel(ProfileViewModel pvm, QueryInfo queryInfo) : base(pvm, queryInfo) { }

        public override bool Validate(bool changed)
        {
            // An unchanged or empty value is accepted without parsing.
            if (!changed || Utilities.IsEmpty(QueryValue)) return true;
            var addresses = new NetworkIPAddressCollection(QueryValue);
            if (addresses.ErrorMessage != null)
            {
                // The message names the first entry that failed, along with the parser's reason.
                Utilities.ShowErrorMessage(string.Format("Entry {0}: {1}", addresses.FirstErrorItem, addresses.ErrorMessage));
                return false;
            }
            // This is only a warning: the value is still accepted and true is returned.
            if (addresses.ContainsUnmaskedZeroTerminatedAddress)
                Utilities.ShowInformationMessage(NetworkIPAddress.TrailingZeroWarning);
            return true;
        }
    }

    public class QueryIpAddressViewModel : QueryAddressViewModel
    {
        public QueryIpAddressViewModel(ProfileViewModel pvm, QueryInfo queryInfo) : base(pvm, queryInfo) { }
        public override string QueryName { get { return "QUERY.IpAddress"; } }
        public override string QueryTitle { get { return QueryUIFactoryIpAddress.Title; } }
    }

    public class QueryGatewayAddressViewModel : QueryAddressViewModel
    {
        public QueryGatewayAddressViewModel(ProfileViewModel pvm, QueryInfo queryInfo) : base(pvm, queryInfo) { }
        public override string QueryName { get { return "QUERY.GatewayAddress"; } }
        public override string QueryTitle { get { return QueryUIFactoryGatewayAddress.Title; } }
    }

    public class QueryDnsSuffixViewModel : QueryViewModel
    {
        public QueryDnsSuffixViewModel(ProfileViewModel pvm, QueryInfo queryInfo) : base(pvm, queryInfo) { }
        public override string QueryName { get { return "QUERY.DnsSuffix"; } }
        public override string QueryTitle { get { return QueryUIFactoryDnsSuffix.Title; } }
    }

    public class QuerySsidViewModel : QueryViewModel
    {
        public QuerySsidViewModel(ProfileViewModel pvm, QueryInfo queryInfo) : base(pvm, queryInfo) { }
        public override string QueryName { get { return "QUERY.Ssid"; } }
        public override string QueryTitle { get { return QueryUIFactorySsid.Title; } }
    }
}
