/*
 * Holds the back-end model of the set-printer action, whose one setting is the printer name kept
 * in the Printer field. PopulateFromMetadata and PopulateFromActionInfo fill that field from
 * metadata name/value pairs or from the ActionInfo settings collection. AddToMetadata and
 * PopulateActionInfo write it back under the same PrinterKeyName key. The nested Printers class
 * exposes the winspool SetDefaultPrinter call that FrontEndActionSetPrinter uses.
 */
using System.Linq;
using Melreren.AlvaDex;
using System.Runtime.InteropServices;

namespace Melreren.ActionSetPrinter
{
    public class ActionSetPrinter : PsAction
    {
        /// <summary>
        /// ActionFactorySetPrinter, ActionUIFactorySetPrinter and ActionSetPrinterViewModel all
        /// return this constant as their action name, so changing it changes all of them together.
        /// </summary>
        public const string actionName = "ACTION.SetPrinter";
        /// <summary>
        /// Every reader and writer of the printer name in these files uses this key: metadata, the
        /// ActionInfo settings, the view model's ActionInfo indexer and the front-end action.
        /// </summary>
        public const string PrinterKeyName = "Printer";

        private const string SetPrinterHelp = "This node represents the settings for the SetPrinter action. The key's name must not be changed";
        private const string PrinterHelp = "The filename and path of the default printer name.";

        string Printer = "";

        public override string ActionName
        {
            get
            {
                return actionName;
            }
        }

        protected override string HelpString
        {
            get { return SetPrinterHelp; }
        }

        protected override bool AllowMultipleInstances
        {
            get { return false; }
        }


        public ActionSetPrinter(ActionInfo info)
            : base(info)
        {

        }

        public ActionSetPrinter(PsMetadata actionMetadata, string profileGuid, string actionGuid)
            : base(actionMetadata, profileGuid, actionGuid)
        {

        }

        protected override ActionInfo PopulateActionInfo(ActionInfo actionInfo)
        {
            actionInfo._SettingsCollection.Settings.Add(new SerializableKeyValuePair(PrinterKeyName, Printer));
            return actionInfo;
        }

        public override void PerformAction()
        {
        }

        protected override void AddToMetadata(bool withHelp, PsMetadata metadata)
        {
            metadata[PrinterKeyName] = Printer;

            if (withHelp)
                metadata.HelpNameValuePairs[PrinterKeyName] = PrinterHelp;
        }

        protected override void PopulateFromMetadata(PsMetadata actionMetadata)
        {
            // Keys other than PrinterKeyName are ignored. If the key appears more than once the
            // last value wins, and if it is absent Printer keeps its previous value.
            foreach (var kv in actionMetadata.GetNameValuePairs())
            {
                switch (kv.Key)
                {
                    case PrinterKeyName:
                        Printer = kv.Value;
                        break;
                }
            }
        }

        protected override void PopulateFromActionInfo(ActionInfo actionInfo)
        {
            var pairs = actionInfo._SettingsCollection.ToDictionary();
            Printer = Utilities.GetValue(pairs, PrinterKeyName);
        }

        public static class Printers
        {
            [DllImport("winspool.drv", SetLastError=true, CharSet = CharSet.Auto)]
            public static extern bool SetDefaultPrinter(string Name);
        }

    }
}
