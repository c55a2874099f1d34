/*
 * Exported through MEF as the branding action's UI factory. It creates the editing view model, the
 * front-end action run in the user's session, the ribbon button and the button image. It also
 * reports that only one instance is allowed and that the action is not offered in user profiles.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Ribbon;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.ActionBranding
{
    [Export(typeof(IActionUIFactory))]
    public class ActionUIFactoryBranding : IActionUIFactory
    {
        public const string Title = "Branding";
        
        public ActionViewModel CreateViewModel(ProfileViewModel pvm, ActionInfo actionInfo)
        {
            return new ActionBrandingViewModel(pvm, actionInfo);
        }

        /// <summary>
        /// The interface member forwards to the static property, so both report false.
        /// </summary>
        bool IActionUIFactory.AllowMultiple
        {
            get { return ActionUIFactoryBranding.AllowMultiple; }
        }

        public static bool AllowMultiple { get { return false; } }
        public string ActionTitle
        {
            get { return Title; }
        }

        public string ImageSource
        {
            get { return "/ActionBranding;Component/Images/logotrans.png"; }
        }

        public bool CanGoAnywhere
        {
            get { return false; }
        }

        public BitmapImage AddActionImage
        {
            get { return new BitmapImage(new Uri("pack://application:,,," + ImageSource)); }
        }

        public string ActionName
        {
            get { return ActionFactoryBranding.Name; }
        }

        public RibbonMenuItem AddActionButton
        {
            get { return new AddActionButtonBranding(); }
        }


        public bool AvailableInUserProfiles
        {
            get { return false; }
        }

        public FrontEndAction CreateFrontEndAction(ProfileInfo profileInfo, ActionInfo actionInfo)
        {
            return new FrontEndActionBranding(actionInfo, profileInfo); 
        }
    }
}
