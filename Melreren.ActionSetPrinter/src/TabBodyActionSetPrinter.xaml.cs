/*
 * The editor tab body for the set-printer action. The constructor that takes the view model makes
 * it the DataContext for the XAML bindings and sets the tab title. The add-printer button forwards
 * to that view model's AddPrinter.
 */
using System.Windows;
using System.Windows.Controls;
using Melreren.WPF.Controls;
using Melreren.WPF.Controls.ProfileTreeControl;


namespace Melreren.ActionSetPrinter
{
    /// <summary>
    /// Interaction logic for TabBodyActionSetPrinter.xaml
    /// </summary>
    public partial class TabBodyActionSetPrinter : TabBodyControl
    {
        ActionSetPrinterViewModel avm;
        public TabBodyActionSetPrinter(ActionSetPrinterViewModel avm)
            : this()
        {

            this.avm = avm;
            DataContext = avm;
            TabTitle = "Set printer";
        }
        public TabBodyActionSetPrinter()
        {
            InitializeComponent();
        }


        private void btnAddPrinter_Click(object sender, RoutedEventArgs e)
        {
            // Invoke the "Add New Printer" wizard
            avm.AddPrinter();

        }
    }
}
