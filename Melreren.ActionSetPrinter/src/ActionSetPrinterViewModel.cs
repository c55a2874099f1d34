/*
 * Backs the editor tab for the set-printer action, listing installed printers from a WMI query of
 * Win32_Printer as PrinterControl rows and tracking the selected row. SetPropertiesFromActionInfo
 * or SetDefaults records the saved printer name, and PopulatePrinters matches it against the rows.
 * With no match the system default printer's row is selected; with no printers a single
 * placeholder row is shown. UpdateActionInfoFromProperties writes the selected row's name back.
 * AddPrinter opens a shell printer dialog, queries the printers again and selects the first name
 * that was not listed before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;
using Melreren.WPF.Controls.ProfileTreeControl;
using System.Windows;
using System.Collections.ObjectModel;
using System.Management;

namespace Melreren.ActionSetPrinter
{
    public class ActionSetPrinterViewModel : ActionViewModel
    {
        private const string NoPrintersTitle = "No Printers Installed";
        TabBodyActionSetPrinter tabBody;

        /// <summary>
        /// The saved printer name to select, compared by exact string equality with each row's
        /// PrinterName.
        /// </summary>
        string printerName;
        /// <summary>
        /// The last list read by GetPrinters. AddPrinter compares a fresh list against it to find
        /// printers added since.
        /// </summary>
        IList<string> printers;

		public override bool AllowMultiple
        {
            get { return false; }
        }

        /// <summary>
        /// Registered as a dependency property so the selection can take part in WPF data binding.
        /// No metadata is given, so its default is 0.
        /// </summary>
        public static readonly DependencyProperty SelectedPrinterIndexProperty =
            DependencyProperty.Register(
                "SelectedPrinterIndex",
                typeof(int),
                typeof(ActionSetPrinterViewModel));

        public ObservableCollection<PrinterControl> Printers { get; set; }

        public ActionSetPrinterViewModel(ProfileViewModel pvm, ActionInfo actionInfo)
            : base(pvm, actionInfo)
        {
            tabBody = new TabBodyActionSetPrinter(this);
            TabBody = tabBody;

            Name = "Set printer";
            Printers = new ObservableCollection<PrinterControl>();
            // printers must be assigned before PopulatePrinters runs, because PopulatePrinters
            // reads its Count.
            printers = GetPrinters();
            PopulatePrinters();
        }

        public override string ActionName
        {
            get { return ActionSetPrinter.actionName;  }
            set { }
        }

        internal void AddPrinter()
        {
            // Invoke the "Add New Printer" wizard.
            Type shellAppType = Type.GetTypeFromCLSID(Guid.Parse("13709620-C279-11CE-A49E-444553540000"));
            var shell = (Shell32.IShellDispatch6)Activator.CreateInstance(shellAppType);
            shell.FindPrinter("", "", "");

            var newPrinters = GetPrinters();

            // Look for the new printer in the new list
            string newPrinter = null;
            // These are the names in the fresh list that are missing from the old one. If several
            // printers were added, only the first in query order is selected.
            var newPrinterList = newPrinters.Where(s=> printers.IndexOf(s) == -1).ToList();
            if( newPrinterList.Count >0)
            {
                newPrinter = newPrinterList[0];
            }


            // When no new name appears, printers, printerName and the rows all stay as they were.
            if (newPrinter != null)
            {
                printers = newPrinters;
                printerName = newPrinter;
                PopulatePrinters();
            }
        }

        private void PopulatePrinters()
        {
            Printers.Clear();

            // An empty list yields one placeholder row flagged IsNoPrinters and selected at index
            // 0. UpdateActionInfoFromProperties checks that flag.
            if (printers.Count == 0)
            {
                var pc = new PrinterControl(NoPrintersTitle);
                pc.IsNoPrinters = true;
                Printers.Add(pc);
                SelectedPrinterIndex = 0;
                return;
            }

            int defaultIndex = 0;
            // -1 means no match yet. For printers [A, B, C], printerName B gives index 1; an empty
            // printerName matches nothing, so the default printer's row is used. If a name
            // repeats, the last matching row wins.
            SelectedPrinterIndex = -1;
            foreach (string name in printers)
            {
                PrinterControl pc = new PrinterControl(name);
                Printers.Add(pc);
                if (pc.PrinterName == printerName )
                {
                    SelectedPrinterIndex = defaultIndex;
                }

                defaultIndex++;
            }

            if (SelectedPrinterIndex == -1)
            {
                SelectedPrinterIndex = GetDefaultPrinterIndex();
            }
        }


        /// <summary>
        /// Reads the system default printer name through PrinterSettings and returns the index of
        /// the row with that name. Any exception, or a name that matches no row, yields 0, the
        /// first row.
        /// </summary>
        int GetDefaultPrinterIndex()
        {
            try
            {
                string defaultPrinterName = new System.Drawing.Printing.PrinterSettings().PrinterName;
                for (int i = 0; i < Printers.Count; i++)
                {
                    if (Printers[i].PrinterName == defaultPrinterName)
                        return i;
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public override string Name
        {
            get
            {
                return "Set Printer";
            }
            set
            {
            }
        }

        public int SelectedPrinterIndex
        {
            get { return (int)GetValue(SelectedPrinterIndexProperty); }
            set { SetValue(SelectedPrinterIndexProperty, value); }
        }

        protected override void UpdateActionInfoFromProperties()
        {
            try
            {
                // PopulatePrinters always adds at least one row, so row 0 is either the
                // placeholder or a real printer.
                if (Printers[0].IsNoPrinters)
                {
                    ActionInfo[ActionSetPrinter.PrinterKeyName] = "";
                }
                else
                {
                    // If SelectedPrinterIndex falls outside the rows, the indexer throws and the
                    // catch below swallows it, so the stored name keeps its previous value.
                    ActionInfo[ActionSetPrinter.PrinterKeyName] = Printers[SelectedPrinterIndex].PrinterName;
                }
            }
            catch (Exception) { }
        }

        protected override void SetPropertiesFromActionInfo()
        {
            // Only records the saved name. It is matched against the rows in PopulatePrinters.
            printerName = ActionInfo[ActionSetPrinter.PrinterKeyName];
        }

        /// <summary>
        /// If PopulatePrinters runs with this empty name, no real printer row matches and selection
        /// falls back to the system default printer.
        /// </summary>
        protected override void SetDefaults()
        {
            printerName = "";
        }


        /// <summary>
        /// Queries WMI for every Win32_Printer and returns their Name values in query order,
        /// disposing each ManagementObject after reading it. A failure to connect or query is not
        /// caught here, so it reaches the caller, including the constructor.
        /// </summary>
        static IList<string> GetPrinters()
        {
            var scope = new ManagementScope(@"\root\cimv2");
            scope.Connect();

            // Select Printers 
            ObjectQuery printerQuery = new ObjectQuery("SELECT * FROM Win32_Printer");

            IList<string> printers = new List<string>();

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(printerQuery))
            using (ManagementObjectCollection found = searcher.Get())
            {
                foreach (ManagementObject printer in found)
                using (printer)
                {
                    printers.Add(printer["Name"].ToString());
                }
            }

            return printers;
        }

        private static string PrinterStatusToString(ushort status)
        {
            string statusString = "Unknown";

            switch (status)
            {
                case 1:
                    statusString = "Other";
                    break;
                case 2:
                    statusString = "Unknown";
                    break;
                case 3:
                    statusString = "Idle";
                    break;
                case 4:
                    statusString = "Printing";
                    break;
                case 5:
                    statusString = "Warming up";
                    break;
                case 6:
                    statusString = "Stopped printing";
                    break;
                case 7:
                    statusString = "Offline";
                    break;
                default:
                    statusString = "Unknown";
                    break;
            }
            return statusString;
        }

    }
}
