/*
 * Ribbon menu item whose content is defined in its XAML; the constructor loads that markup through
 * InitializeComponent.
 */
using System.Windows.Controls.Ribbon;

namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// Interaction logic for AddActionButtonCustomSettings.xaml
   /// </summary>
   public partial class AddActionButtonCustomSettings : RibbonMenuItem
   {
      public AddActionButtonCustomSettings()
      {
         InitializeComponent();
      }
   }
}
