/*
 * Code-behind for the ribbon menu item that ActionUIFactorySetPrinter returns for adding a
 * set-printer action; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;


namespace Melreren.ActionSetPrinter
{
    /// <summary>
    /// Interaction logic for AddActionButtonSetPrinter.xaml
    /// </summary>
    public partial class AddActionButtonSetPrinter : RibbonMenuItem
    {
        public AddActionButtonSetPrinter()
        {
            InitializeComponent();
        }
    }
}
