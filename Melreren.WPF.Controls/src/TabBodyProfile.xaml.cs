/*
 * Builds the tab body that edits one profile, set up once in the constructor from the
 * ProfileViewModel. The default profile hides its query section and explanation and locks its
 * name, while other profiles show them. Choosing an entry in the query-type combo box adds a query
 * of that type through the view model, and name edits are written straight back to it. A profile
 * still named with the "< New >" placeholder gets focus on load and has its text selected when
 * focused.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;
using Melreren.WPF.Controls.QueryControl;

namespace Melreren.WPF.Controls
{
    /// <summary>
    /// Interaction logic for TabBodyProfile.xaml
    /// </summary>
    public partial class TabBodyProfile : TabBodyControl
    {
        private const string Explanation = "All queries must match the current network state for this profile to become active. Remember, only one profile can be active at any time and they are evaluated in the order they appear in the tree.";

        private ProfileTreeControl.ProfileViewModel pvm;

        public TabBodyProfile(ProfileTreeControl.ProfileViewModel pvm): this ()
        {
            this.pvm = pvm;
            DataContext = pvm;

            TabTitle = "Profile";

            tbInformation.Text = "Use one or more queries to match a network connection.";

            if (pvm.IsDefaultProfile)
            {
                SPQueriesMain.Visibility = Visibility.Hidden;
                lblQueries.Visibility = Visibility.Hidden;

                tbUnknownNetwork.Text = "This is the profile that the system uses if none of the other profiles match the network state. You can not delete this profile nor add conditions to it, but you can add actions.";
                tbUnknownNetwork.Visibility = Visibility.Visible;

                txtProfileName.IsEnabled = false;

                tbInformation.Visibility = Visibility.Hidden;

                bExplanation.Visibility = Visibility.Hidden;

                // This removal and the matching add below keep bInformation in spProfileName at
                // most once, using a count of one child to mean it is absent.
                if (spProfileName.Children.Count > 1)
                {
                    spProfileName.Children.Remove(bInformation);
                }
            }
            else
            {
                SPQueriesMain.Visibility = Visibility.Visible;
                lblQueries.Visibility = Visibility.Visible;
                tbUnknownNetwork.Visibility = Visibility.Hidden;

                tbInformation.Visibility = Visibility.Visible;

                lblExplanation.Text = Explanation;
                bExplanation.Visibility = Visibility.Visible;

                if (spProfileName.Children.Count == 1)
                {
                    spProfileName.Children.Add(bInformation);
                }
            }

        }

        public TabBodyProfile()
        {
            InitializeComponent();
        }

        private void cbQueryTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Resetting to index 0 raises this handler again, so the first item's key must be
            // empty for the check below to stop that pass from adding a second query; resetting
            // also leaves the combo box ready for the next pick.
            string queryType = ((KeyValuePair<string, string>)((ComboBox)e.Source).SelectedItem).Key;

            if (!Utilities.IsEmpty(queryType))
            {
                cbQueryTypes.SelectedIndex = 0;
                pvm.AddQuery(queryType);
            }

        }

        private void txtProfileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.pvm.ProfileName = txtProfileName.Text;
        }

        private void txtProfileName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all lets typing replace the placeholder instead of appending to it.
            if (txtProfileName.Text == "< New >")
            {
                txtProfileName.SelectAll();
            }
        }

        private void TabBodyControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (txtProfileName.Text == "< New >")
            {
                txtProfileName.Focus();
            }
        }
        
    }
}
