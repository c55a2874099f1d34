/*
 * Acts as the tree-node view model for one profile. The constructor copies fields from a
 * ProfileInfo, sets the enabled state and styling, and builds action view models and query
 * controls through ActionUIFactory and QueryUIFactory. Several profile fields are dependency
 * properties so the UI can bind to them. ToProfileInfo writes the edited state back into the same
 * ProfileInfo it was built from. Adding or removing a query recomputes UnusedQueries. Add-action
 * menu items and buttons are enabled through IsActionAllowedHere.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Melreren.WPF.Controls.QueryControl;

using Melreren.AlvaDex;

namespace Melreren.WPF.Controls.ProfileTreeControl {
    public class ProfileViewModel : TreeNodeViewModel {

        /// <summary>
        /// Holds the profile's own tab body, which is also assigned to TabBody; GetTabBodies always
        /// lists it first.
        /// </summary>
        private TabBodyProfile tabBody;

        // Using a DependencyProperty as the backing store for CurrentProfileImageSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CurrentProfileImageSourceProperty =
            DependencyProperty.Register("CurrentProfileImageSource", typeof(String), typeof(ProfileViewModel));

        // Using a DependencyProperty as the backing store for IsUser.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsUserProperty =
            DependencyProperty.Register("IsUser", typeof(Boolean), typeof(ProfileViewModel));

        // Using a DependencyProperty as the backing store for ProfileName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProfileNameProperty =
            DependencyProperty.Register("ProfileName", typeof(String), typeof(ProfileViewModel));

        // Using a DependencyProperty as the backing store for UnusedQueries.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UnusedQueriesProperty =
            DependencyProperty.Register("UnusedQueries", typeof(IDictionary<String, String>), typeof(ProfileViewModel));

        public ProfileViewModel(ProfileInfo info, bool designMode, bool isCurrent = false) {
            Queries = new ObservableCollection<ProfileQueryControl>();
            Actions = new ObservableCollection<ActionViewModel>();

            ProfileInfo = info;

            // The Name setter only writes base.Name, while its getter reads ProfileName, so both
            // are assigned here.
            Name = ProfileName = info.ProfileName;
            ID = info.ID;
            Ordinal = info.Ordinal;
            IsDefaultProfile = info.IsDefaultProfile;
            // IsUser must be set before the enabled check below, which enables the node only when
            // designMode and IsUser differ: non-user profiles in design mode, user profiles
            // otherwise.
            IsUser = info.IsUserProfile;



            /*** Actions */
            IsEnabled = !(designMode == IsUser);
            tabBody = new TabBodyProfile(this);
            TabBody = tabBody;
            // Uses the IsEnabled value just computed, so a non-current disabled profile is drawn
            // gray.
            SetCurrentProfile(isCurrent, IsEnabled);
            // Actions are built in ascending Ordinal order; ToProfileInfo later renumbers them
            // from 0 in collection order.
            foreach (ActionInfo actionInfo in info.Actions.OrderBy(a => a.Ordinal)) {
                ActionViewModel actionVM =
                    ActionUIFactory.NewActionViewModel(actionInfo.ActionName, this, actionInfo, actionInfo.IsUserAction, designMode);
                Actions.Add(actionVM);

            }

            /*** Queries */

            foreach (QueryInfo queryInfo in info.Queries) {
                QueryViewModel queryVM =
                    QueryUIFactory.NewQueryViewModel(queryInfo.QueryName, this, queryInfo);
                Queries.Add(new ProfileQueryControl(queryVM));
            }
            // Must run after the query loop, because query types already present are left out of
            // the result.
            UnusedQueries = GetUnusedQueryTypes();
        }

        public ObservableCollection<ActionViewModel> Actions { get; set; }

        /// <summary>
        /// Stays null until PopulateAddActionMenu first runs.
        /// </summary>
        public ObservableCollection<MenuItemViewModel> AddActionMenuItems { get; set; }

        public String CurrentProfileImageSource {
            get { return (String)GetValue(CurrentProfileImageSourceProperty); }
            set { SetValue(CurrentProfileImageSourceProperty, value); }
        }

        public String ID { get; set; }

        public bool IsDefaultProfile { get; set; }

        public bool IsUser {
            get { return (bool)GetValue(IsUserProperty); }
            set { SetValue(IsUserProperty, value); }
        }

        /// <summary>
        /// Setting Name alone does not change what Name returns, because the getter reads the
        /// ProfileName dependency property.
        /// </summary>
        public override string Name {
            get { return ProfileName; }
            set { base.Name = value; }
        }

        public int Ordinal { get; set; }

        public ProfileInfo ProfileInfo { get; set; }

        public string ProfileName {
            get { return (String)GetValue(ProfileNameProperty); }
            set { SetValue(ProfileNameProperty, value); }
        }

        /*** QUERIES */
        public ObservableCollection<ProfileQueryControl> Queries { get; set; }

        public IDictionary<string, string> UnusedQueries {
            get { return (IDictionary<String, String>)GetValue(UnusedQueriesProperty); }
            set { SetValue(UnusedQueriesProperty, value); }
        }

        /*** Actions */

        public ActionViewModel GetActionByName(string actionName) {
            ActionViewModel result = null;
            // For action types where IsAllowMultiple is true the result is always null; otherwise
            // it is the first action with that name, or null if there is none.
            if (!ActionUIFactory.IsAllowMultiple(actionName))
                result = Actions.FirstOrDefault(a => a.ActionName == actionName);
            return result;
        }

        /// <summary>
        /// Lists the profile's own tab first, then the tab body of each action that has one, in
        /// Actions order; the returned index 0 is the position of the profile's tab.
        /// </summary>
        public override Tuple<int, IList<TabBodyControl>> GetTabBodies() {
            IList<TabBodyControl> tabs = new List<TabBodyControl>() { TabBody };
            foreach (ActionViewModel actionVM in Actions.Where(a => a.TabBody != null)) {
                tabs.Add(actionVM.TabBody);
            }
            return new Tuple<int, IList<TabBodyControl>>(0, tabs);
        }


        public bool HasAnActionOfType(string actionName) {
            return Actions.FirstOrDefault(a => a.ActionName == actionName) != null;
        }

        public ActionViewModel SelectedAction() {
            return Actions.FirstOrDefault(a => a.IsSelected);
        }

        /// <summary>
        /// A current profile gets the marker image in bold green and ignores enabled; any other
        /// profile has no image, normal weight, and black or gray text by enabled.
        /// </summary>
        public void SetCurrentProfile(bool isCurrent, bool enabled) {
            if (isCurrent) {
                CurrentProfileImageSource = "/Melreren.WPF.Controls;component/Images/CurrentProfile.png";
                BorderThickness = new Thickness(0);
                Foreground = new SolidColorBrush(Colors.Green);
                FontWeight = FontWeights.Bold;
            }
            else {
                CurrentProfileImageSource = "";
                BorderThickness = new System.Windows.Thickness(0);
                FontWeight = FontWeights.Normal;
                if (enabled) {
                    Foreground = new SolidColorBrush(Colors.Black);
                }
                else {
                    Foreground = new SolidColorBrush(Colors.Gray);
                }
            }
        }

        /// <summary>
        /// Mutates and returns the ProfileInfo passed to the constructor; Ordinal and any fields
        /// not set here keep their old values, and both lists are replaced.
        /// </summary>
        public ProfileInfo ToProfileInfo() {
            ProfileInfo.ID = ID;
            ProfileInfo.ProfileName = ProfileName;
            ProfileInfo.IsDefaultProfile = IsDefaultProfile;
            ProfileInfo.IsUserProfile = IsUser;
            ProfileInfo.Queries = new List<QueryInfo>();
            ProfileInfo.Actions = new List<ActionInfo>();


            /*** PROFILE/QUERY NODES */

            foreach (ProfileQueryControl queryControl in Queries.Where(q => !Melreren.AlvaDex.Utilities.IsEmpty(q.txtQueryString.Text))) {
                // Only queries whose text box is non-empty by Utilities.IsEmpty are saved; the
                // others are dropped from the result.
                ProfileInfo.Queries.Add(queryControl.Qvm.ToQueryInfo());
            }
            /*** ACTION NODES */
            int ordinal = 0;
            // Ordinals are reassigned from 0 in current order: actions loaded with ordinals 2, 5
            // and 9 are saved as 0, 1 and 2.
            foreach (ActionViewModel avm in Actions) {
                ProfileInfo.Actions.Add(avm.ToActionInfo(ordinal++));
            }

            return ProfileInfo;
        }


        internal void AddQuery(String queryName) {
            // Passes a null QueryInfo to create a new query of that type, then refreshes
            // UnusedQueries so the type drops out of the list.
            QueryViewModel queryVM = QueryUIFactory.NewQueryViewModel(queryName, this, null);
            Queries.Add(new ProfileQueryControl(queryVM));
            UnusedQueries = GetUnusedQueryTypes();
        }

        /// <summary>
        /// Builds the menu items only once, but re-evaluates each item's IsEnabled on every call,
        /// since the result depends on the actions present now; each Tag must be non-null.
        /// </summary>
        internal void PopulateAddActionMenu() {
            if (AddActionMenuItems == null) {
                AddActionMenuItems = new ObservableCollection<MenuItemViewModel>();
                foreach (MenuItemViewModel m in ActionUIFactory.GetAddActionMenuItems()) {
                    AddActionMenuItems.Add(m);
                }
            }
            foreach (MenuItemViewModel m in AddActionMenuItems) {
                m.IsEnabled = IsActionAllowedHere(m.Tag.ToString());
            }
        }

        internal void RemoveQuery(ProfileQueryControl profileQueryControl) {
            // Recomputing afterwards makes the removed query type available again.
            Queries.Remove(profileQueryControl);
            UnusedQueries = GetUnusedQueryTypes();
        }

        private IDictionary<string, string> GetUnusedQueryTypes() {
            // The empty-string key is a placeholder entry. For example, with all types {A, B, C}
            // and a query B present, the result is {"", A, C}.
            IDictionary<string, string> result = new Dictionary<string, string> { { "", "< Add query >" } };
            IList<String> exists = new List<String>();
            foreach (ProfileQueryControl queryControl in Queries) {
                exists.Add(queryControl.Qvm.QueryName);
            }
            IDictionary<String, String> all = QueryUIFactory.AllQueryTypes();
            foreach (KeyValuePair<String, String> nameValue in all) {
                if (!exists.Contains(nameValue.Key))
                    result[nameValue.Key] = nameValue.Value;
            }
            return result;
        }

        /// <summary>
        /// Skips items that are not Controls; each control's Tag string is taken as the action
        /// name.
        /// </summary>
        public void EnableDisableAddActionButtonsFor(ItemCollection addActionControls) {
            foreach (Object c in addActionControls) {
                Control control = c as System.Windows.Controls.Control;
                if (control != null) { 
                    control.IsEnabled = IsActionAllowedHere(control.Tag.ToString());
                }
            }

        }

        /// <summary>
        /// Reads the static MainTree.IsDesignMode rather than the constructor's designMode. In
        /// design mode, an action is blocked only on a user profile and only when the action cannot
        /// go anywhere. Otherwise it must be available in user profiles, and the profile must be a
        /// user profile or the action must be able to go anywhere.
        /// </summary>
        internal bool IsActionAllowedHere(string actionName) {
            bool result = false;
            ActionUIFactory.ActionProperties props = ActionUIFactory.GetActionProperties(actionName);
            if (MainTree.IsDesignMode) {
                result = !(IsUser && !props.CanGoAnywhere);
            }
            else {
                result = props.AvailableInUserProfiles && (IsUser || props.CanGoAnywhere);
            }
            // A single-instance action is refused once the profile already has one. For example,
            // at run time on a user profile with AvailableInUserProfiles true, the action is
            // allowed until a first copy is added.
            result = result && (props.AllowMultiple || !HasAnActionOfType(actionName));
            return result;
        }
    }
}
