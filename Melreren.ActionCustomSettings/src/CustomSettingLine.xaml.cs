/*
 * Shows one custom setting as a row bound to its view model, with buttons that either delete the
 * row from the parent list or edit it in a modal CustomSettingEditor.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melreren.ActionCustomSettings
{
   public partial class CustomSettingLine : UserControl
   {
      public string Description
      {
         get { return txtDescription.Text; }
      }

      public CustomSettingViewModel Csvm { get; set; }

      public ActionCustomSettingsViewModel Avm { get; set; }

      public CustomSettingLine(ActionCustomSettingsViewModel avm, CustomSettingViewModel csvm)
      {
         InitializeComponent();
         Csvm = csvm;
         Avm = avm;
         this.DataContext = Csvm;
      }

      private void btnSettingDelete_Click(object sender, RoutedEventArgs e)
      {
         // Removing the line from the parent collection is the whole deletion; nothing here
         // touches the registry.
         Avm.CustomSettingLines.Remove(this);
      }

      private void btnSettingEdit_Click(object sender, RoutedEventArgs e)
      {
         EditSetting();
      }

      public void EditSetting()
      {
         // The editor works on a copy, so Csvm changes only if the user closes through the
         // editor's validated close path, which copies the values back.
         CustomSettingEditor editor = new CustomSettingEditor(new CustomSettingViewModel(Csvm));
         editor.ShowDialog();
      }
   }
}
