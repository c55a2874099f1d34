/*
 * Edits one query of a profile: the text box pushes each keystroke into the bound QueryViewModel,
 * the delete button asks that model's owning profile model to remove this control, and leaving the
 * box triggers validation, told whether the text differs from what it held on entry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Melreren.WPF.Controls.ProfileTreeControl;
using Melreren.AlvaDex;

namespace Melreren.WPF.Controls.QueryControl
{
    /// <summary>
    /// Interaction logic for ProfileQueryControl.xaml
    /// </summary>
    public partial class ProfileQueryControl : System.Windows.Controls.UserControl
    {
        private string preEditQueryStringValue;

        public QueryViewModel Qvm;

        public ProfileQueryControl(QueryViewModel qvm) : this()
        {
            this.Qvm = qvm;

            this.DataContext = Qvm;

        }

        public ProfileQueryControl()
        {
            InitializeComponent();

        }

        private void btnQueryDelete_Click(object sender, RoutedEventArgs e)
        {
            this.Qvm.Pvm.RemoveQuery(this);
        }

        private void PSProfileQueryControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtQueryString.Focus();
        }

        private void txtQueryString_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Qvm stays null when only the parameterless constructor runs, so edits made then are
            // not pushed anywhere.
            if (Qvm != null)
            {
                Qvm.QueryValue = txtQueryString.Text;
            }
        }

        private void txtQueryString_LostFocus(object sender, RoutedEventArgs e)
        {
            // Compares against the snapshot taken in GotFocus, so text edited and then restored to
            // its entry value counts as unchanged.
            bool queryStringChanged = (preEditQueryStringValue != txtQueryString.Text);
            Qvm.Validate(queryStringChanged);
        }

        private void txtQueryString_GotFocus(object sender, RoutedEventArgs e)
        {
            preEditQueryStringValue = txtQueryString.Text;
        }

    }
}
