/*
 * Supplies the Wireless SSID query title and builds its view model, passing the profile and query
 * info straight through.
 */
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.WPF.Controls
{
    internal class QueryUIFactorySsid : IQueryUIFactory
    {
        public const string Title = "Wireless SSID";

        public QueryViewModel CreateViewModel(ProfileViewModel pvm, QueryInfo queryInfo)
        {
            return new QuerySsidViewModel(pvm, queryInfo);
        }

        public string QueryTitle => Title;
    }
}
