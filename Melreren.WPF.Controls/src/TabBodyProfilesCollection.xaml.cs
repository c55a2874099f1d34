/*
 * Shows a profiles-collection view model as a tab body titled with its name. A design-mode flag
 * switches the help label and explanation text box between an editable, bordered look and a
 * borderless, gray, unfocusable look. Clicking the logo asks the view model to pick a new logo
 * file.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Melreren.WPF.Controls
{
    /// <summary>
    /// Interaction logic for TabBodyProfilesCollection.xaml
    /// </summary>
    public partial class TabBodyProfilesCollection : TabBodyControl
    {
        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent creates the named
        /// controls before this body sets them.
        /// </summary>
        public TabBodyProfilesCollection(ProfileTreeControl.ProfilesCollectionViewModel vm, bool designMode) : this()
        {
            DataContext = vm;
            TabTitle = vm.Name;
            // Hidden rather than Collapsed, so the label keeps its layout space when not in design
            // mode.
            this.lbImageHelp.Visibility = designMode ? Visibility.Visible : Visibility.Hidden;
            this.tbExplanationText.Focusable = designMode;
            if (designMode)
            {
                tbExplanationText.BorderThickness = new Thickness(1);
            }
            else
            {
                tbExplanationText.BorderThickness = new Thickness(0);
                tbExplanationText.Foreground = new SolidColorBrush(Colors.Gray);
            }
        }

        public TabBodyProfilesCollection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts DataContext, so it relies on the view model set by the first constructor.
        /// </summary>
        private void imgLogo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((ProfileTreeControl.ProfilesCollectionViewModel)DataContext).PickNewLogoFile();
        }

    }
}
