/*
 * Supplies the WPF side of the map-drives action to the host through a MEF export. It creates the
 * front-end action that performs the mappings, the editing view model and the ribbon menu item for
 * adding the action, and it provides the title and icon. The remaining settings, such as
 * AllowMultiple, are fixed values.
 */
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;
using Melreren.WPF.Controls.ProfileTreeControl;
using System.Windows.Controls.Ribbon;

namespace Melreren.ActionMapDrives
{
    [Export(typeof(IActionUIFactory))]
    public class ActionUIFactoryMapDrives : IActionUIFactory
    {
        FrontEndAction IActionUIFactory.CreateFrontEndAction(ProfileInfo profileInfo, ActionInfo actionInfo)
        {
            return new FrontEndActionMapDrives(actionInfo, profileInfo);
        }

        public ActionViewModel CreateViewModel(ProfileViewModel pvm, ActionInfo actionInfo)
        {
            return new ActionMapDrivesViewModel(pvm, actionInfo);
        }

        public bool AllowMultiple { get { return true; } }

        public bool AvailableInUserProfiles { get { return true; } }

        public const string Title = "Map drives";
        public string ActionTitle { get { return Title; } }

        public string ImageSource { get { return "/ActionMapDrives;Component/Images/MapNetworkDrive.png"; } }
        
        public bool CanGoAnywhere { get { return false; } }

        public BitmapImage AddActionImage { get { return new BitmapImage(new System.Uri("pack://application:,,," + ImageSource)); } }

        public string ActionName { get { return ActionFactoryMapDrives.Name; } }

        public RibbonMenuItem AddActionButton 
        {
            get
            {
                // Each read of the property returns a newly created menu item rather than a cached
                // one.
                var item = new AddActionButtonMapDrives();
                return item;
            } 
        }
    }
}
