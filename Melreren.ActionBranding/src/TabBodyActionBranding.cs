/*
 * Code-behind of the branding tab: it binds to the view model, lets the user choose a wallpaper
 * image file and keeps the screen saver group box enabled only while the manage check box is
 * ticked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Melreren.WPF.Controls;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.ActionBranding
{
    /// <summary>
    /// Interaction logic for TabBodyActionBranding.xaml
    /// </summary>
    public partial class TabBodyActionBranding : TabBodyControl
    {
        ActionBrandingViewModel avm;

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent creates the named
        /// controls before they are set; the check box and group box start from the view model's
        /// ManageScreenSaver.
        /// </summary>
        public TabBodyActionBranding(ActionBrandingViewModel avm) : this()
        {
            this.avm = avm;
            this.DataContext = avm;
            this.TabTitle = "Branding";
            this.chkManageScreensaver.IsChecked = this.avm.ManageScreenSaver;
            this.gbScreensaver.IsEnabled = this.avm.ManageScreenSaver;
        }
        public TabBodyActionBranding()
        {
            InitializeComponent();
        }
        private void btnWallpaper_Click(object sender, RoutedEventArgs e)
        {
            // Marks the click as handled so the routed event does not bubble further.
            e.Handled = true;
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = "Select a wallpaper file";
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            openFileDialog.Filter = "Image files|*.bmp;*.jpg;*.jpeg;*.png";
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;

            // Cancelling the dialog leaves Wallpaper unchanged.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                avm.Wallpaper = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Enables the group box and updates the view model from the same check state, keeping the
        /// two in step.
        /// </summary>
        private void chkManageScreensaver_Click(object sender, RoutedEventArgs e)
        {
            this.gbScreensaver.IsEnabled = this.chkManageScreensaver.IsChecked.Value;
            this.avm.ManageScreenSaver = this.chkManageScreensaver.IsChecked.Value;
        }
    }
}
