/*
 * Hosts a modal editor window for one registry custom setting that is bound to a
 * CustomSettingViewModel. When the value kind changes, the single edit control in spValue is
 * swapped for the IEditControl that matches the new kind, and the value is reset to an empty
 * default of that kind. On close, the key path and pair name are checked first. The edit control
 * then writes its text into Csvm.SettingValue. Only if all of this succeeds are the edited values
 * copied back into the view model they were cloned from.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.XPath;

using Melreren.AlvaDex;

namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// Interaction logic for CustomSettingEditor.xaml
   /// </summary>
   public partial class CustomSettingEditor : Window
   {
      public CustomSettingEditor()
      {
         InitializeComponent();
         // Validated stays false until a close attempt passes Validate, so callers can tell a
         // confirmed edit from a window closed any other way.
         Validated = false;
      }

      /// <summary>
      /// Binds straight to the given view model; when that is a clone, the original changes only
      /// through btnClose_Click.
      /// </summary>
      public CustomSettingEditor(CustomSettingViewModel csvm, bool newEntry = false)
         : this()
      {
         Csvm = csvm;
         this.DataContext = csvm;
      }

      public CustomSettingEditor(CustomSetting cs, ActionCustomSettingsViewModel avm)
         : this()
      {
         // If the view model cannot be built, the error is logged and Csvm stays null, leaving the
         // window without a data context.
         try
         {
            Csvm = new CustomSettingViewModel(cs, avm);
            this.DataContext = Csvm;
         }
         catch (Exception e)
         {
            Utilities.LogError("Error constructing CustomSettingControl", e);
         }
      }

      /// <summary>
      /// Upper width limit that each edit control applies to itself as its MaxWidth.
      /// </summary>
      public const int ControlMaxWidth = 500;

      public bool Validated { get; set; }
      public CustomSettingViewModel Csvm;
      /// <summary>
      /// Holds the kind whose edit control is now in spValue; it is null until the first selection
      /// event, which tells loading an existing value apart from the user switching kinds.
      /// </summary>
      private string currentlyLoadedControlKind;

      private void cboTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // Reselecting the kind already shown keeps both the control and the current value.
         if (currentlyLoadedControlKind != Csvm.ValueKind)
         {
            spValue.Children.Clear();  // Remove current control from datafield value pair stackpanel

            // Each branch resets SettingValue to an empty value of the type that kind's control
            // expects, but only when an earlier control was loaded, so a stored value survives the
            // first load. Example: an existing DWord setting opens with its number in an
            // IntegerEditControl; switching to String then sets SettingValue to "" and loads a
            // StringEditControl.
            switch (Csvm.ValueKind)
            {
               case "Binary":
                  {
                     // Clear value if switching to different editor
                     if (currentlyLoadedControlKind != null)
                        Csvm.SettingValue = new byte[1];

                     spValue.Children.Add(new EditControls.BinaryEditControl(Csvm));
                     break;
                  }

               case "DWord":
                  {
                     // Clear value if switching to different editor
                     if (currentlyLoadedControlKind != null)
                        Csvm.SettingValue = 0;

                     spValue.Children.Add(new EditControls.IntegerEditControl(Csvm));
                     break;
                  }

               // QWord uses the same integer control as DWord but is reset to the long 0L rather
               // than the int 0.
               case "QWord":
                  {
                     // Clear value if switching to different editor
                     if (currentlyLoadedControlKind != null)
                        Csvm.SettingValue = 0L;

                     spValue.Children.Add(new EditControls.IntegerEditControl(Csvm));
                     break;
                  }

               case "MultiString":
                  {
                     // Clear value if switching to different editor
                     if (currentlyLoadedControlKind != null)
                        Csvm.SettingValue = new string[1] { "" };

                     spValue.Children.Add(new EditControls.MultiStringEditControl(Csvm));
                     break;
                  }

               // Any kind not named above, including String, falls back to the plain string
               // editor.
               default:
                  {
                     // Clear value if switching to different editor
                     if (currentlyLoadedControlKind != null)
                        Csvm.SettingValue = "";

                     spValue.Children.Add(new EditControls.StringEditControl(Csvm));
                     break;
                  }
            }

            currentlyLoadedControlKind = Csvm.ValueKind;
         }
      }

      private void btnClose_Click(object sender, RoutedEventArgs e)
      {
         // An invalid entry leaves the window open; by this point Validate has already shown its
         // message or the control has rejected the value.
         Validated = Validate();

         if (Validated)
         {
            // For an edited clone, the validated values are copied back into the original here;
            // closing the window any other way leaves the original untouched.
            if (Csvm.ClonedFrom != null)
               Csvm.ClonedFrom.CopyFromClone(Csvm);

            this.Close();
         }
      }

      private bool Validate()
      {
         bool valid = true;

         try
         {
            string errorMsg = null;
            // The checks run in order and only the first failure is reported. Example:
            // "Software\Foo\" passes the empty check and fails the trailing backslash test, while
            // "Software\\Foo" fails the double backslash test.
            if (Utilities.IsEmpty(Csvm.KeyString))
            {
               errorMsg = "Error: The key path must not be empty.";
            }
            else if (Csvm.KeyString.StartsWith(@"\") || Csvm.KeyString.EndsWith(@"\"))
            {
               errorMsg = @"Error: Key path must not start or end with a backslash.";
            }
            else if (Csvm.KeyString.IndexOf(@"\\") != -1)
            {
               errorMsg = @"Error: Key path must not include double backslashes.";
            }
            else if (Utilities.IsEmpty(Csvm.PairName))
            {
               errorMsg = "The name/value pair must have a name.";
            }

            valid = (errorMsg == null);

            if (valid)
            {
               // The first child of spValue is the control loaded by cboTypes_SelectionChanged;
               // its Validate writes the entered text into Csvm.SettingValue, so the value is only
               // taken from the control at this point.
               IEditControl child = spValue.Children[0] as IEditControl;
               valid = child.Validate();
            }
            else
            {
               Utilities.ShowErrorMessage(errorMsg);
            }
         }
         catch (Exception)
         {
            // Any exception during checking makes the entry invalid, and no message is shown.
            valid = false;
         }

         return valid;
      }
   }
}
