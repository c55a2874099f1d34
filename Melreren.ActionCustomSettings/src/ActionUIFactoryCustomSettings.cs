using System;
using System.ComponentModel.Composition;
using System.Windows.Controls.Ribbon;
using System.Windows.Media.Imaging;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// Exported for MEF through IActionUIFactory. It pairs the editor and the front end with the
   /// action name ActionFactoryCustomSettings.Name.
   /// </summary>
   [Export(typeof(IActionUIFactory))]
   public class ActionUIFactoryCustomSettings : IActionUIFactory
   {
      public const string Title = "Custom settings";

      public FrontEndAction CreateFrontEndAction(ProfileInfo profileInfo, ActionInfo actionInfo)
      {
         return new FrontEndActionCustomSettings(actionInfo, profileInfo);
      }

      public ActionViewModel CreateViewModel(ProfileViewModel pvm, ActionInfo actionInfo)
      {
         return new ActionCustomSettingsViewModel(pvm, actionInfo);
      }

      public bool AllowMultiple { get { return true; } }

      public bool AvailableInUserProfiles { get { return true; } }

      public string ActionTitle { get { return Title; } }

      public string ImageSource { get { return "/ActionCustomSettings;Component/images/Options_Settings.gif"; } }

      public bool CanGoAnywhere { get { return false; } }

      public BitmapImage AddActionImage { get { return new BitmapImage(new Uri("pack://application:,,," + ImageSource)); } }

      public string ActionName { get { return ActionFactoryCustomSettings.Name; } }

      /// <summary>
      /// A new menu item on each read, because a WPF element can have only one logical parent.
      /// </summary>
      public RibbonMenuItem AddActionButton { get { return new AddActionButtonCustomSettings(); } }
   }
}
