/*
 * Represents one row of the printer list. It shows a printer name in its txtPrinterName element
 * and keeps the same string for the view model's name comparisons. An IsNoPrinters flag marks the
 * placeholder row used when no printers exist.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melreren.ActionSetPrinter
{
    /// <summary>
    /// Interaction logic for PrinterControl.xaml
    /// </summary>
    public partial class PrinterControl : UserControl
    {
        private string printerName;
        public PrinterControl()
        {
            InitializeComponent();
        }

        public string PrinterName
        {
            get { return printerName; }
            set { txtPrinterName.Text = value; printerName = value; }
        }

        public PrinterControl(string printerName)
            :this(printerName, null)
        {
        }

        public PrinterControl(string printerName, string status)
        :this()
        {
            PrinterName = printerName;
        }

        public bool IsNoPrinters { get; set; }
    }
}
