/*
 * Supplies the Gateway Address query title and builds its view model, passing the profile and
 * query info straight through.
 */
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.WPF.Controls
{
    internal class QueryUIFactoryGatewayAddress : IQueryUIFactory
    {
        public const string Title = "Gateway Address";

        public QueryViewModel CreateViewModel(ProfileViewModel pvm, QueryInfo queryInfo)
        {
            return new QueryGatewayAddressViewModel(pvm, queryInfo);
        }

        public string QueryTitle => Title;
    }
}
