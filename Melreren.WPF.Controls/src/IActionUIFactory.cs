/*
 * Defines the contract for a pluggable action type. An implementation reports the action's title,
 * name, images, menu button and placement rules, and builds the action's view model and its
 * front-end action from profile and action data.
 */
using System;

using System.Windows.Controls.Ribbon;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Melreren.WPF.Controls.ProfileTreeControl;
using Melreren.AlvaDex;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;


namespace Melreren.WPF.Controls {
    /// <summary>
    /// InheritedExport makes MEF export every class that implements this interface under the
    /// IActionUIFactory contract, with no attribute needed on the class.
    /// </summary>
    [InheritedExport(typeof(IActionUIFactory))]
    public interface IActionUIFactory {
        ActionViewModel CreateViewModel(ProfileViewModel profileViewModel, ActionInfo actionInfo);
        String ActionTitle { get; }
        String ActionName { get; }
        bool CanGoAnywhere { get; }
        String ImageSource { get; }
        BitmapImage AddActionImage { get; }
        bool AllowMultiple { get; }
        RibbonMenuItem AddActionButton { get; }

        FrontEndAction CreateFrontEndAction(ProfileInfo profileInfo, ActionInfo actionInfo);

        bool AvailableInUserProfiles { get; }
    }

}
