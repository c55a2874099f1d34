/*
 * Supplies the IP Address query title and builds its view model, passing the profile and query
 * info straight through.
 */
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.WPF.Controls
{
    internal class QueryUIFactoryIpAddress : IQueryUIFactory
    {
        public const string Title = "IP Address";

        public QueryViewModel CreateViewModel(ProfileViewModel pvm, QueryInfo queryInfo)
        {
            return new QueryIpAddressViewModel(pvm, queryInfo);
        }

        public string QueryTitle => Title;
    }
}
