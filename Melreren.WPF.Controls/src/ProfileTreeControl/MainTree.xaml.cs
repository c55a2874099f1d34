/*
 * Hosts the profile tree and passes its user actions to outside listeners. The control creates and
 * owns a TreeViewModel and makes it the DataContext, both in SetConfig, which also supplies the
 * bound collection, and on Loaded. Changes in the tree's selection become RootNodeSelected,
 * ProfileSelected or ActionSelected events, chosen by the type of the selected item. Move events
 * from the view model are raised again as this control's own events. Context-menu clicks become
 * MenuClickEvent with an enum value, and clicks in the add-action menu become AddActionEvent with
 * the menu item's tag.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Melreren.AlvaDex;

namespace Melreren.WPF.Controls.ProfileTreeControl
{
    public partial class MainTree : UserControl
    {
        /// <summary>
        /// Each value is raised by one menu click handler, except RequestCurrentProfile, which is
        /// raised when the add-action menu opens.
        /// </summary>
        public enum MenuEventRequests
        {
            AddProfile,
            DeleteProfile,
            ActivateProfile,
            DeleteAction,
            RunAction,
            RunActions,
            RequestCurrentProfile
        };
        public class MenuClickEventArgs : EventArgs
        {
            public readonly MenuEventRequests MenuClickAction;

            public MenuClickEventArgs(MenuEventRequests action)
            {
                MenuClickAction = action;
            }
        }

        /// <summary>
        /// Carries the Tag of the chosen add-action menu item to AddActionEvent subscribers.
        /// </summary>
        public class StringEventArgs : EventArgs
        {
            public readonly string StringArgument;

            public StringEventArgs(string stringArgument)
            {
                StringArgument = stringArgument;
            }
        }

        public event EventHandler<MenuClickEventArgs> MenuClickEvent;
        public event EventHandler<StringEventArgs> AddActionEvent;

        /// <summary>
        /// Subscribers run synchronously before this returns. AddAction_ContextMenuOpening relies
        /// on that to have the current profile updated before it reads it.
        /// </summary>
        protected void OnMenuEvent(MenuEventRequests action)
        {
            if (MenuClickEvent != null)
            {
                MenuClickEvent(this, new MenuClickEventArgs(action));
            }
        }

        /// <summary>
        /// Subscribers receive only the action name taken from the menu item's Tag.
        /// </summary>
        protected void OnAddAction(ProfileViewModel pvm, string actionName)
        {
            if (AddActionEvent != null)
            {
                AddActionEvent(this, new StringEventArgs(actionName));
            }
        }

        #region Public Variables

        public TreeView PSTreeInstance;
        public TreeViewModel mainModelView;
        private string _title;
        /// <summary>
        /// Created in the constructor with a reference to this control. It serves as the
        /// DataContext for all of the tree's bindings.
        /// </summary>
        public TreeViewModel treeViewModel;
        public static bool IsDesignMode { get; set; }

        /// <summary>
        /// The three selection events are invoked without a null check. A selection whose event has
        /// no subscriber throws an exception, which PSTree_SelectedItemChanged catches and logs.
        /// </summary>
        public delegate void RootNodeSelectedHandler(RootTreeNodeViewModel rootNode, EventArgs e);
        public event RootNodeSelectedHandler RootNodeSelected;
        public delegate void ProfileSelectedHandler(ProfileViewModel profile, EventArgs e);
        public event ProfileSelectedHandler ProfileSelected;
        public delegate void ActionSelectedHandler(ActionViewModel action, EventArgs e);
        public event ActionSelectedHandler ActionSelected;

        /// <summary>
        /// These move events are raised only after Loaded has subscribed to the view model's own
        /// move events.
        /// </summary>
        public delegate void ProfileMovedHandler(ProfileViewModel profile, int ordinal, EventArgs e);
        public event ProfileMovedHandler ProfileMoved;
        public delegate void ActionMovedHandler(ActionViewModel action, int ordinal, EventArgs e);
        public event ActionMovedHandler ActionMoved;

        #endregion

        #region Constructor

        public MainTree()
        {
            // InitializeComponent comes first so that named XAML elements exist before the view
            // model is created.
            InitializeComponent();
            treeViewModel = new TreeViewModel(this);
            treeViewModel.FontSize = 11F;
        }

        void treeViewModel_ProfileMoved(ProfileViewModel profile, int ordinal, EventArgs e)
        {
            if (ProfileMoved != null)
            {
                ProfileMoved(profile, ordinal, e);
            }
        }

        void treeViewModel_ActionMoved(ActionViewModel action, int ordinal, EventArgs e)
        {
            if (ActionMoved != null)
            {
                ActionMoved(action, ordinal, e);
            }
        }
        #endregion

        #region Public Properties

        public bool IsUser { get; set; }

        /// <summary>
        /// Sets the ICollectionView that has been bound to the TreeView
        /// </summary>
        /// <param name="treeBindingObject"></param>
        public void SetConfig(ICollectionView treeBindingObject)
        {
            // Setting DataContext here binds the tree right away. Loaded sets the same model
            // again.
            treeViewModel.TreeObjects = treeBindingObject;

            // set the DataContext to be the tree view model.
            this.DataContext = treeViewModel;
        }

        /// <summary>
        /// Retrieve or Set the title of the tree view
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                // Shows the title in the XAML element named gbHolder.
                gbHolder.Header = _title;
            }
        }

        /// <summary>
        /// Event listener for when the user selects a new tree node
        /// </summary>
        private void PSTree_SelectedItemChanged(object sender, EventArgs e)
        {
            try
            {
                // The runtime type of SelectedItem chooses the event to raise. Any other type, or
                // null, raises nothing.
                if (((TreeView)sender).SelectedItem is RootTreeNodeViewModel)
                {
                    RootTreeNodeViewModel currentRoot = (RootTreeNodeViewModel)((TreeView)sender).SelectedItem;
                    RootNodeSelected(currentRoot, e);
                }
                else if (((TreeView)sender).SelectedItem is ProfileViewModel)
                {
                    ProfileViewModel currentProfile = (ProfileViewModel)((TreeView)sender).SelectedItem;
                    ProfileSelected(currentProfile, e);
                }
                else if (((TreeView)sender).SelectedItem is ActionViewModel)
                {
                    ActionViewModel currentAction = (ActionViewModel)((TreeView)sender).SelectedItem;
                    ActionSelected(currentAction, e);
                }
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error in event handler for SelectedItemChanged in tree", ex);
                //isn't really any top level place to handle an exception so just eat it here
            }
        }
        #endregion Public Properties

        #region Private Methods
        /// <summary>
        /// Event used to perform the initial set of data bindings, after the control has been loaded
        /// </summary>
        private void PSTree_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // set the DataContext to be the tree view model.
                this.DataContext = treeViewModel;

                // turn on the drag and drop features
                treeViewModel.PSTreeIsDragDrop = true;

                // The view model's move events are re-raised as this control's ProfileMoved and
                // ActionMoved. Loaded runs again after each unload, so earlier subscriptions are
                // removed first.
                treeViewModel.ProfileMoved -= treeViewModel_ProfileMoved;
                treeViewModel.ActionMoved -= treeViewModel_ActionMoved;
                treeViewModel.ProfileMoved += new TreeViewModel.ProfileMovedHandler(treeViewModel_ProfileMoved);
                treeViewModel.ActionMoved += new TreeViewModel.ActionMovedHandler(treeViewModel_ActionMoved);
            }
            catch (Exception ex)
            {
                Utilities.LogError("Error in event handler for Loaded in tree.", ex);
                //isn't really any top level place to handle an exception so just eat it here                
            }
        }

        private void DeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            OnMenuEvent(MenuEventRequests.DeleteProfile);
        }  

        private void ActivateProfile_Click(object sender, RoutedEventArgs e)
        {
            OnMenuEvent(MenuEventRequests.ActivateProfile);
        }     

        private void RunActions_Click(object sender, RoutedEventArgs e)
        {
            OnMenuEvent(MenuEventRequests.RunActions);
        }      

        private void RunAction_Click(object sender, RoutedEventArgs e)
        {
            OnMenuEvent(MenuEventRequests.RunAction);
        } 

        private void AddProfile_Click(object sender, RoutedEventArgs e)
        {
            OnMenuEvent(MenuEventRequests.AddProfile);
        }       

        private void DeleteAction_Click(object sender, RoutedEventArgs e)
        {
            OnMenuEvent(MenuEventRequests.DeleteAction);
        }

        /// <summary>
        /// Select the treeview item when the mouse is right clicked on it. This make sures that the same
        /// context menu is displayed for the right clicked node consitently even if it wasn't selected before.
        /// </summary>
        private void PSTree_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the element that was clicked to the TreeViewItem that contains it.
            // Selecting that item makes the context menu apply to the node that was right-clicked.
            TreeViewItem treeNode = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeNode != null)
            {
                treeNode.IsSelected = true;
                // If the click is not on a node, the event is left unhandled and nothing is
                // selected.
                e.Handled = true;
            }
        }

        private static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            // Stops at the first TreeViewItem, or at null when the top of the visual tree is
            // reached.
            while (source != null && !(source is TreeViewItem))
            {
                try
                {
                    source = VisualTreeHelper.GetParent(source);
                }
                catch (Exception)
                {
                    source = null;
                }
            }

            return source as TreeViewItem;
        }

        private void AddAction_ContextMenuOpening(object sender, RoutedEventArgs e)
        {
            //Specifically requests the current profile
            OnMenuEvent(MenuEventRequests.RequestCurrentProfile);

            // Relies on a RequestCurrentProfile subscriber having set CurrentlySelectedProfile
            // synchronously. A null profile here would throw when the menu is populated.
            ProfileViewModel currentPVM = treeViewModel.CurrentlySelectedProfile;
            currentPVM.PopulateAddActionMenu();
        }

        private void AddAction_Click(object sender, RoutedEventArgs e)
        {
            Control item = sender as Control;
            if(item != null)
            {
                // Each add-action menu item is bound to a MenuItemViewModel, whose Tag names the
                // action to add.
                MenuItemViewModel mivm = item.DataContext as MenuItemViewModel;
                ProfileViewModel currentPVM = treeViewModel.CurrentlySelectedProfile;

                OnAddAction(currentPVM, mivm.Tag);
            }
        }
        #endregion Private Methods

        private void AddAction_Loaded(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if(item != null)
            {
                MenuItemViewModel mivm = item.DataContext as MenuItemViewModel;

                if (mivm != null)
                {
                    item.Icon = new Image() {
                        Source = new BitmapImage(new Uri("pack://application:,,," + mivm.ImageSource)),
                        Height = 16,
                        Width = 16,
                    };
                }
            }
        }
    }
}
