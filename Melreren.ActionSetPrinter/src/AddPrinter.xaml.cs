/*
 * Code-behind for a user control that loads its XAML. Its second constructor also keeps a
 * reference to the set-printer view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melreren.ActionSetPrinter
{
    /// <summary>
    /// Interaction logic for AddPrinter.xaml
    /// </summary>
    public partial class AddPrinter : UserControl
    {
        private ActionSetPrinterViewModel avm;
        public AddPrinter()
        {
            InitializeComponent();
        }

        
        public AddPrinter(ActionSetPrinterViewModel avm) : this()
        {
            this.avm = avm;
        }

        private void btnAddPrinter_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
