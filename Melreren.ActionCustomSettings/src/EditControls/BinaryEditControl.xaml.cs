/*
 * Edits a binary setting in a hex editor. When the control loads, it wraps the view model's byte
 * array in a Windows Forms HexBox and hosts it inside the WPF grid. Validate then copies the
 * edited bytes back into the view model. Loaded must run before Validate, because the hex box is
 * created only in the Loaded handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melreren.ActionCustomSettings.EditControls
{
    /// <summary>
    /// Interaction logic for BinaryEditControl.xaml
    /// </summary>
    public partial class BinaryEditControl : UserControl,IEditControl
    {
        #region Properties

        /// <summary>
        /// Null until UserControl_Loaded runs.
        /// </summary>
        private Be.Windows.Forms.HexBox hexBox { get; set; }
        
        public CustomSettingViewModel Vm { get; set; }

        #endregion



        #region Constructors

        public BinaryEditControl()
        {
            InitializeComponent();
        }

        public BinaryEditControl(CustomSettingViewModel vm) : this()
        {
            this.Vm = vm;
            this.PopulateControl(vm.SettingValue);
        }

        #endregion


        #region Methods
        public void PopulateControl(object settingValue)
        {
        }

        public bool Validate()
        {
            // The cast holds because the Loaded handler always installs a DynamicByteProvider; its
            // byte list is converted back to an array, and validation never rejects the edit.
            var bytes = ((Be.Windows.Forms.DynamicByteProvider)hexBox.ByteProvider).Bytes;
            this.Vm.SettingValue = Melreren.AlvaDex.Utilities.ListToArray(bytes);
            return true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var host = new System.Windows.Forms.Integration.WindowsFormsHost();
            hexBox = new Be.Windows.Forms.HexBox();
            hexBox.AllowDrop = false;
            hexBox.BytesPerLine = 8;
            hexBox.UseFixedBytesPerLine = true;
            hexBox.LineInfoVisible = true;
            hexBox.StringViewVisible = true;

            host.Child = hexBox;

            // SettingValue must hold a byte array here; the explicit cast throws for any other
            // type.
            byte[] buffer = (byte[])this.Vm.SettingValue;
            var bytes = Melreren.AlvaDex.Utilities.ArrayToList(buffer);
            hexBox.ByteProvider = new Be.Windows.Forms.DynamicByteProvider(bytes);

            // The host is added only at load time, so the editor appears once the control is in
            // the visual tree.
            gdMain.Children.Add(host);
        }

        #endregion
    }
}
