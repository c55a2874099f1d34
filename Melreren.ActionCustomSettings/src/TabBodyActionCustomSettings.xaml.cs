/*
 * Tab page that edits one Custom Settings action, with ActionCustomSettingsViewModel as its
 * DataContext. The name text box writes straight into the view model's Name and the tab header.
 * TabTitle falls back to "< New settings >" while Name is empty. The Add button opens a modal
 * CustomSettingEditor and appends a line only when the editor reports the setting as validated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;

namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// Interaction logic for TabBodyActionCustomSettings.xaml
   /// </summary>
   public partial class TabBodyActionCustomSettings : TabBodyControl
   {
      private ActionCustomSettingsViewModel avm;

      public override string TabTitle { get { return GetTabTitle(); } }

      public TabBodyActionCustomSettings(ActionCustomSettingsViewModel avm)
         : this()
      {
         this.avm = avm;
         DataContext = avm;
      }

      public TabBodyActionCustomSettings()
      {
         InitializeComponent();
      }

      private void addButton_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            CustomSettingViewModel csvm = new CustomSettingViewModel(null, avm);
            CustomSettingEditor cse = new CustomSettingEditor(csvm, true);
            cse.ShowDialog();
            // Only a setting the editor validated becomes a line.
            if (cse.Validated)
               avm.CustomSettingLines.Add(new CustomSettingLine(avm, csvm));
         }
         catch (Exception exc)
         {
            Utilities.LogError("ActionCustomSettings error on clicking the \"Add\" button", exc);
            // The error is logged first and then rethrown, so it still reaches the caller.
            throw;
         }
      }

      private string GetTabTitle()
      {
         string title = ActionCustomSettings.NewSettingsName;
         // avm is null when the control was built with the parameterless constructor; the
         // placeholder name is used then.
         if (avm != null && !Utilities.IsEmpty(avm.Name))
            title = avm.Name;
         return title;
      }

      private void txtName_GotFocus(object sender, RoutedEventArgs e)
      {
         // Selects the placeholder text so that the first keystroke replaces it.
         if (txtName.Text == ActionCustomSettings.NewSettingsName)
            txtName.SelectAll();
      }

      private void txtName_TextChanged(object sender, TextChangedEventArgs e)
      {
         // Runs on every text change; the header is updated only once the control sits in a tab.
         avm.Name = txtName.Text;
         if (TabItem != null)
            TabItem.Header = txtName.Text;
      }

      private void TabBodyControl_Loaded(object sender, RoutedEventArgs e)
      {
         // Only a new action, still carrying the placeholder name, takes focus in the name box on
         // load.
         if (avm.Name == ActionCustomSettings.NewSettingsName)
            txtName.Focus();
      }
   }
}
