/*
 * Edits a MultiString value as multi-line text, with one array element per line. On construction
 * the view model's string array is joined into the text box. Validate splits the text back into an
 * array and stores it in the view model.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Melreren.ActionCustomSettings.EditControls
{
   /// <summary>
   /// Interaction logic for MultiStringEditControl.xaml
   /// </summary>
   public partial class MultiStringEditControl : UserControl, IEditControl
   {
      public CustomSettingViewModel Vm { get; set; }

      public MultiStringEditControl()
      {
         InitializeComponent();
         MaxWidth = CustomSettingEditor.ControlMaxWidth;
      }

      public MultiStringEditControl(CustomSettingViewModel vm)
         : this()
      {
         Vm = vm;
         PopulateControl(vm.SettingValue);
      }

      public void PopulateControl(object settingValue)
      {
         string newValue = "";

         // A null value shows an empty box; otherwise the value must be a string array, and each
         // element after the first goes on a new line. Example: {"a", "b"} becomes "a", a newline,
         // then "b".
         if (settingValue != null)
         {
            string[] stringArray = (string[])settingValue;
            StringBuilder sb = new StringBuilder(stringArray[0]);

            for (int i = 1; i < stringArray.Length; i++)
               sb.Append(Environment.NewLine + stringArray[i]);

            newValue = sb.ToString();
         }

         txtValue.Text = newValue;
      }

      public bool Validate()
      {
         // Splitting keeps empty entries, so blank lines survive and an empty box gives a
         // one-element array holding ""; any text is accepted.
         Vm.SettingValue = txtValue.Text.Split(new string[] { Environment.NewLine },
                                               StringSplitOptions.None);
         return true;
      }
   }
}
