/*
 * Exported through MEF as an IActionUIFactory, this factory supplies the editor pieces of the
 * set-printer action. These are the profile-editor view model, the ribbon menu item and icon for
 * adding the action, and the FrontEndActionSetPrinter that applies the setting. AddActionButton
 * and AddActionImage build a new object on every get.
 */
using System;
using System.ComponentModel.Composition;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;
using Melreren.WPF.Controls.ProfileTreeControl;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;


namespace Melreren.ActionSetPrinter
{
    [Export(typeof(IActionUIFactory))]
    public class ActionUIFactorySetPrinter : IActionUIFactory
    {
        public const string Title = "Set printer";

        #region IActionUIFactory Members

        public ActionViewModel CreateViewModel(ProfileViewModel pvm, ActionInfo actionInfo)
        {
            return new ActionSetPrinterViewModel(pvm, actionInfo);
        }

        /// <summary>
        /// Both this static property and the explicit IActionUIFactory.AllowMultiple below return
        /// false. Callers going through the interface see only the explicit one.
        /// </summary>
        public static bool AllowMultiple { get { return false; } }

        public string ActionTitle
        {
            get { return Title; }
        }

        public string ImageSource
        {
            get { return "/ActionSetPrinter;Component/Images/Printer.png"; }
        }

        public bool CanGoAnywhere
        {
            get { return true; }
        }

        public BitmapImage AddActionImage
        {
            // Prefixing the application pack scheme turns the relative ImageSource into an
            // absolute pack URI for the Printer.png resource in the ActionSetPrinter assembly. A
            // new BitmapImage is loaded on every get.
            get { return new BitmapImage(new Uri("pack://application:,,," + ImageSource)); }
        }

        #endregion

        #region IActionUIFactory Members


        public string ActionName
        {
            get { return ActionSetPrinter.actionName; }
        }

        public System.Windows.Controls.Ribbon.RibbonMenuItem AddActionButton
        {
            get
            {
                return new AddActionButtonSetPrinter();
            }
        }

        #endregion

        #region IActionUIFactory Members

        public bool AvailableInUserProfiles
        {
            get { return true; }
        }

        public FrontEndAction CreateFrontEndAction(ProfileInfo profileInfo, ActionInfo actionInfo)
        {
            return new FrontEndActionSetPrinter(actionInfo, profileInfo);
        }

        #endregion

        #region IActionUIFactory Members


        bool IActionUIFactory.AllowMultiple
        {
            get { return false; }
        }

        #endregion
    }
}
