/*
 * Code-behind for a ribbon menu item whose content is defined in XAML; its constructor only loads
 * that markup.
 */
using System.Windows.Controls.Ribbon;

namespace Melreren.ActionMapDrives
{
    /// <summary>
    /// Interaction logic for AddActionButtonMapDrives.xaml
    /// </summary>
    public partial class AddActionButtonMapDrives : RibbonMenuItem
    {
        public AddActionButtonMapDrives()
        {
            InitializeComponent();
        }
    }
}
