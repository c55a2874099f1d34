/*
 * Edits a 32- or 64-bit integer setting as decimal or hexadecimal text. The radio buttons switch
 * the display base by reformatting a cached 64-bit value. That value comes from the view model
 * until the text box loses focus holding a parsable number, after which the typed value is reused.
 * Keystrokes are filtered by the current base. Validate parses the final text at the setting's
 * width, writes it back through ToSignedRepresentation, and reports range or format errors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Melreren.AlvaDex;

namespace Melreren.ActionCustomSettings.EditControls
{
    /// <summary>
    /// Interaction logic for IntegerEditControl.xaml
    /// </summary>
    public partial class IntegerEditControl : UserControl, IEditControl
    {
        #region Statics
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string),
            typeof(IntegerEditControl));

        static Regex decimalRegex = new Regex(@"\d+");
        /// <summary>
        /// Both patterns are unanchored, so IsMatch succeeds when the typed text contains at least
        /// one matching character.
        /// </summary>
        static Regex hexRegex = new Regex(@"([a-fA-F\d])+");
        #endregion

        #region Members
        /// <summary>
        /// Holds the number shown in either base; useCurrentValue says whether it came from the
        /// user's last parsed text or must be reloaded from the view model.
        /// </summary>
        ulong currentValue64 = 0;
        bool isQword = false;
        bool useCurrentValue = false;
        #endregion


        #region Properties
        public CustomSettingViewModel Vm { get; set; }
        #endregion


        #region Constructors
        public IntegerEditControl()
        {
            InitializeComponent();
        }
        public IntegerEditControl(CustomSettingViewModel vm) : this()
        {
            this.Vm = vm;
            // Only the QWord kind selects 64-bit handling; every other kind is treated as 32-bit
            // with an int cast.
            this.isQword = (vm.ValueKind == RegistryValueKind.QWord.ToString());
            this.PopulateControl(vm.SettingValue);
        }
        #endregion


        #region Event Handlers

        private void rbDecimal_Checked(object sender, RoutedEventArgs e)
        {
            // Switching base reformats the same number, for example 255 in decimal becomes "ff" in
            // hex.
            this.txtValue.Text = ToDecimalString();
        }

        private void rbHex_Checked(object sender, RoutedEventArgs e)
        {
            this.txtValue.Text = ToHexString();
        }

        private void txtValue_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parsed in the currently selected base; if parsing fails, the next base switch
                // falls back to the view model's value.
                this.currentValue64 = StringToUint64(txtValue.Text, rbHex.IsChecked.Value);
                useCurrentValue = true;
            }
            catch (Exception)
            {
                useCurrentValue = false;
            }
            
        }

        private void txtValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = rbHex.IsChecked.Value ? hexRegex : decimalRegex;
            if (!re.IsMatch(e.Text))
            {
                // Marking the event handled drops the keystroke.
                e.Handled = true;
            }
        }

        #endregion


        #region Methods

        private string ToDecimalString()
        {
            if (!useCurrentValue)
            {
                if (isQword)
                {
                    // SettingValue must be a boxed long for QWord and a boxed int otherwise;
                    // unboxing to any other type throws InvalidCastException.
                    currentValue64 = Utilities.ToUnsignedRepresentation((long)Vm.SettingValue);
                }
                else
                {
                    currentValue64 = Utilities.ToUnsignedRepresentation((int)Vm.SettingValue);
                }
            }
            return currentValue64.ToString();
        }

        private string ToHexString()
        {
            if (!useCurrentValue)
            {
                if (isQword)
                {
                    currentValue64 = Utilities.ToUnsignedRepresentation((long)Vm.SettingValue);
                }
                else
                {
                    currentValue64 = Utilities.ToUnsignedRepresentation((int)Vm.SettingValue);
                }
            }
            
            // Lowercase hex with no prefix or zero padding.
            return currentValue64.ToString("x");
        }

        public void PopulateControl(object settingValue)
        {
            // Clearing the flag makes the next display read the view model; when rbDecimal becomes
            // checked, its handler fills the text box.
            useCurrentValue = false;
            this.rbDecimal.IsChecked = true;
        }

        public bool Validate()
        {
            bool ret = false;
            string msg = "";
            try
            {
                
                if(isQword)
                {
                    // The range message is built before parsing so the OverflowException handler
                    // can report the limit that matches the width.
                    msg = String.Format("Out of range. Must be beteen 0 and {0}.", UInt64.MaxValue);
                    Vm.SettingValue = Utilities.ToSignedRepresentation(StringToUint64(txtValue.Text, rbHex.IsChecked.Value));
                }
                else
                {
                    msg = String.Format("Out of range. Must be beteen 0 and {0}.", UInt32.MaxValue);
                    // For example, "ffffffff" in hex parses to 4294967295, while "100000000"
                    // overflows and shows the 32-bit range message.
                    Vm.SettingValue = Utilities.ToSignedRepresentation(StringToUint32(txtValue.Text, rbHex.IsChecked.Value));
                }
                
                ret = true;
            }
            catch (OverflowException)
            {
                Utilities.ShowErrorMessage(msg);
            }
            catch (FormatException)
            {
                Utilities.ShowErrorMessage("Invalid number string");
            }
            catch (ArgumentOutOfRangeException)
            {
                // Base-16 conversion of an empty box throws this instead of FormatException.
                Utilities.ShowErrorMessage("Invalid number string");
            }
            
            // On false, SettingValue is left unchanged, because it is assigned only after a
            // successful parse.
            return ret;
        }

        private uint StringToUint32(string s,bool hexFormat)
        {
            if (hexFormat)
            {
                return Convert.ToUInt32(s, 16);
            }
            return Convert.ToUInt32(s);
        }

        private ulong StringToUint64(string s, bool hexFormat)
        {
            if (hexFormat)
            {
                return Convert.ToUInt64(s, 16);
            }
            // Negative decimal text such as "-1" throws OverflowException rather than
            // FormatException.
            return Convert.ToUInt64(s);
        }


        #endregion
    }
}
