/*
 * The main window edits profiles and actions held in ClientConfig's observable lists. Tree events
 * feed ShowNode, which rebuilds the tab control from the chosen node's tab bodies and records the
 * selected node and its profile in two fields. Menu commands, the ribbon and AddAction act on
 * those fields. ClearTabs empties both fields, and so do deletes and every new selection. Moves,
 * adds and deletes edit the lists in place. Profile changes are followed by
 * ClientConfig.UpdateOrdinals, so each profile's ordinal keeps matching its list position.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.AlvaDexClient
{
    /// <summary>
    /// The main window: the profile tree, the tab bodies of the selected node, and the ribbon with
    /// save, re-detect, ADMX export and the add-ins' "Add Action" buttons.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The selected node's profile: the profile itself, an action's owning profile, or null for
        /// the root node.
        /// </summary>
        private ProfileViewModel selectedProfile;
        private TreeNodeViewModel selectedNode;

        public MainWindowController Controller { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            mainTree.SetConfig(ClientConfig.OnlyConfig.TreeBindingObject);
            // The root gets a null profile, so ShowNode disables Add Action while it is selected.
            mainTree.RootNodeSelected += (node, e) => ShowNode(node, null);
            mainTree.ProfileSelected += (pvm, e) => ShowNode(pvm, pvm);
            mainTree.ActionSelected += (avm, e) => ShowNode(avm, avm.Pvm);
            mainTree.ProfileMoved += MainTree_ProfileMoved;
            mainTree.ActionMoved += MainTree_ActionMoved;
            mainTree.MenuClickEvent += MainTree_MenuClickEvent;
            mainTree.AddActionEvent += (s, e) => AddAction(e.StringArgument);
            foreach (RibbonMenuItem button in ActionUIFactory.GetAddActionButtons())
            {
                // Each add-in button carries its action name in Tag, read from the sender when it
                // is clicked.
                button.Click += (s, e) => AddAction((string)((FrameworkElement)s).Tag);
                mbAddAction.Items.Add(button);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClientConfig.OnlyConfig.DisplayCurrentProfile();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ClientConfig.RefreshFromRegistryIfNecessary();
        }

        /// <summary>
        /// Marks the given profile as the current one in the tree.
        /// </summary>
        public void SetCurrentProfile(string guid)
        {
            ClientConfig.OnlyConfig.CurrentProfileGuid = guid;
            // Both lists are walked. Only the profile whose ID equals guid is flagged as current,
            // and each keeps its own IsEnabled. If no ID matches, nothing is flagged.
            foreach (ProfileViewModel pvm in ClientConfig.OnlyConfig.CorporateProfileViewModels.Concat(ClientConfig.OnlyConfig.UserProfileViewModels))
                pvm.SetCurrentProfile(pvm.ID == guid, pvm.IsEnabled);
        }

        private void ShowNode(TreeNodeViewModel node, ProfileViewModel profile)
        {
            // ClearTabs nulls selectedNode and selectedProfile, so it must run before they are
            // set.
            ClearTabs();
            selectedNode = node;
            selectedProfile = profile;
            mbAddAction.IsEnabled = profile != null;
            if (profile != null)
                profile.EnableDisableAddActionButtonsFor(mbAddAction.Items);

            // Item1 is the index of the tab to select, and Item2 holds the bodies in tab order.
            Tuple<int, System.Collections.Generic.IList<TabBodyControl>> tabs = node.GetTabBodies();
            foreach (TabBodyControl body in tabs.Item2)
            {
                var item = new TabItem { Header = body.TabTitle, Content = body };
                body.TabItem = item;
                tcTabBodies.Items.Add(item);
            }
            tcTabBodies.SelectedIndex = tabs.Item1;
        }

        private static ObservableCollection<ProfileViewModel> ListOf(ProfileViewModel pvm)
        {
            // Any profile not in the user list is taken to belong to the corporate list.
            return ClientConfig.OnlyConfig.UserProfileViewModels.Contains(pvm)
                ? ClientConfig.OnlyConfig.UserProfileViewModels
                : ClientConfig.OnlyConfig.CorporateProfileViewModels;
        }

        private void MainTree_ProfileMoved(ProfileViewModel profile, int ordinal, EventArgs e)
        {
            ObservableCollection<ProfileViewModel> profiles = ListOf(profile);
            // An ordinal past the end is clamped to the last index. For example, with 3 profiles,
            // ordinal 5 moves the profile to index 2.
            profiles.Move(profiles.IndexOf(profile), Math.Min(ordinal, profiles.Count - 1));
            ClientConfig.UpdateOrdinals(profiles);
        }

        private void MainTree_ActionMoved(ActionViewModel action, int ordinal, EventArgs e)
        {
            // Unlike profile moves, no ordinal renumbering follows here.
            ObservableCollection<ActionViewModel> actions = action.Pvm.Actions;
            actions.Move(actions.IndexOf(action), Math.Min(ordinal, actions.Count - 1));
        }

        private void MainTree_MenuClickEvent(object sender, MainTree.MenuClickEventArgs e)
        {
            // This is null unless the selected node is an action.
            ActionViewModel action = selectedNode as ActionViewModel;
            switch (e.MenuClickAction)
            {
                case MainTree.MenuEventRequests.AddProfile:
                    AddProfile();
                    break;
                case MainTree.MenuEventRequests.DeleteProfile:
                    // Disabled profiles and the default profile can't be deleted, and such a
                    // request does nothing.
                    if (selectedProfile != null && selectedProfile.IsEnabled && !selectedProfile.IsDefaultProfile)
                    {
                        ObservableCollection<ProfileViewModel> profiles = ListOf(selectedProfile);
                        profiles.Remove(selectedProfile);
                        ClientConfig.UpdateOrdinals(profiles);
                        ClearTabs();
                    }
                    break;
                case MainTree.MenuEventRequests.ActivateProfile:
                    if (selectedProfile != null)
                        ClientConfig.SetProfile(selectedProfile.ID);
                    break;
                case MainTree.MenuEventRequests.DeleteAction:
                    if (action != null && action.IsEnabled)
                    {
                        action.Pvm.Actions.Remove(action);
                        ClearTabs();
                    }
                    break;
                case MainTree.MenuEventRequests.RunAction:
                    // The service runs the action first. Only when it reports success does the
                    // front-end part run here, as a one-element list.
                    if (action != null && ClientConfig.RunAction(action))
                        SysTrayApp.RunFrontEndActions(action.Pvm.ProfileInfo, new[] { action.ActionInfo });
                    break;
                case MainTree.MenuEventRequests.RunActions:
                    if (selectedProfile != null)
                    {
                        // The ProfileInfo is built from the view model, so it reflects what the
                        // editor currently shows.
                        ProfileInfo profile = selectedProfile.ToProfileInfo();
                        if (ClientConfig.RunActions(profile))
                            SysTrayApp.RunFrontEndActions(profile, profile.Actions);
                    }
                    break;
                case MainTree.MenuEventRequests.RequestCurrentProfile:
                    // This hands the window's selection back to the tree's view model.
                    mainTree.treeViewModel.CurrentlySelectedProfile = selectedProfile;
                    break;
            }
        }

        /// <summary>
        /// A tab body can have one parent only, so the old tabs let go of theirs before they go.
        /// </summary>
        private void ClearTabs()
        {
            foreach (TabItem item in tcTabBodies.Items)
                item.Content = null;
            tcTabBodies.Items.Clear();
            selectedNode = selectedProfile = null;
            mbAddAction.IsEnabled = false;
        }

        /// <summary>
        /// A new profile goes into the list that can be edited in this mode, ahead of the default
        /// profile.
        /// </summary>
        private void AddProfile()
        {
            ObservableCollection<ProfileViewModel> profiles = ClientConfig.GetActiveViewModelList();
            var info = new ProfileInfo { ProfileName = Profile.NewProfileName, IsUserProfile = !ClientConfig.DesignMode };
            var pvm = new ProfileViewModel(info, ClientConfig.DesignMode);
            ProfileViewModel defaultProfile = profiles.FirstOrDefault(p => p.IsDefaultProfile);
            // The new profile goes just ahead of the default one. For example, [A, B, Default]
            // becomes [A, B, New, Default]. Without a default profile it is appended.
            profiles.Insert(defaultProfile == null ? profiles.Count : profiles.IndexOf(defaultProfile), pvm);
            ClientConfig.UpdateOrdinals(profiles);
            pvm.IsSelected = true;
        }

        private void AddAction(string actionName)
        {
            // An add request with no profile selected is ignored.
            if (selectedProfile == null)
                return;
            ActionViewModel avm = ActionUIFactory.NewActionViewModel(actionName, selectedProfile, null, !ClientConfig.DesignMode, ClientConfig.DesignMode);
            selectedProfile.Actions.Add(avm);
            // Expanding the profile keeps the newly selected action visible in the tree.
            selectedProfile.IsExpanded = true;
            avm.IsSelected = true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            ClientConfig.SaveClientConfig(true, true);
        }

        private void Redetect_Click(object sender, RoutedEventArgs e)
        {
            // RedetectNetwork returns the GUID of the profile to mark as current.
            SetCurrentProfile(Controller.RedetectNetwork());
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            string lastPath = ClientConfig.OnlyConfig.LastExportPath;
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "ADMX templates|*.admx",
                DefaultExt = ".admx",
                InitialDirectory = Directory.Exists(lastPath) ? lastPath : ""
            };
            if (dialog.ShowDialog(this) == true)
            {
                // The directory is remembered only when the user confirms, so a cancel keeps the
                // previous one.
                ClientConfig.OnlyConfig.LastExportPath = Path.GetDirectoryName(dialog.FileName);
                // The service's result string from the export is shown to the user as is.
                Utilities.ShowInformationMessage(ClientConfig.ExportToAdmx(dialog.FileName));
            }
        }
    }
}
