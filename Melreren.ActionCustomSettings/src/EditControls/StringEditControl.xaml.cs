/*
 * Edits a string value in a single text box, loading the view model's value on construction and
 * writing the text back when Validate is called.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Melreren.ActionCustomSettings.EditControls
{
   public partial class StringEditControl : UserControl, IEditControl
   {
      public CustomSettingViewModel Vm { get; set; }

      public StringEditControl()
      {
         InitializeComponent();
         MaxWidth = CustomSettingEditor.ControlMaxWidth;
      }

      public StringEditControl(CustomSettingViewModel vm)
         : this()
      {
         Vm = vm;
         PopulateControl(vm.SettingValue);
      }

      public void PopulateControl(object settingValue)
      {
         string newValue = "";

         // A null value shows an empty box.
         if (settingValue != null)
            newValue = settingValue as string;

         txtValue.Text = newValue;
      }

      public bool Validate()
      {
         // Any text, including an empty one, is accepted and becomes the raw value.
         Vm.SettingValue = txtValue.Text;
         return true;
      }
   }
}
