using System.Windows;
using System.Windows.Controls;

using System.Linq;

using Melreren.AlvaDex;

namespace Melreren.ActionBranding
{
    public partial class AddActionButtonBranding
    {
        /// <summary>
        /// Returned as a fresh instance by ActionUIFactoryBranding.AddActionButton.
        /// </summary>
        public AddActionButtonBranding()
        {
            this.InitializeComponent(); // This pulls the component from the xaml file associated with this file
        }
    }
}
