/*
 * Supplies the DNS Suffix query title and builds its view model, passing the profile and query
 * info straight through.
 */
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.WPF.Controls
{
    internal class QueryUIFactoryDnsSuffix : IQueryUIFactory
    {
        public const string Title = "DNS Suffix";

        public QueryViewModel CreateViewModel(ProfileViewModel pvm, QueryInfo queryInfo)
        {
            return new QueryDnsSuffixViewModel(pvm, queryInfo);
        }

        public string QueryTitle => Title;
    }
}
