/*
 * Acts as the drop target for the profile tree, deciding which drags are allowed and turning a
 * completed drop into a move event. DragOver marks a drop as an insert-style move in only two
 * cases. One is a profile onto another profile when neither is the default profile and both are
 * enabled. The other is an action onto another enabled action in the same profile. Drop then
 * raises ProfileMoved or ActionMoved with the insert index, and the reordering itself is left to
 * subscribers.
 */
using Melreren.WPF.DragDrop;
using System;
using System.ComponentModel;
using System.Windows;

namespace Melreren.WPF.Controls.ProfileTreeControl
{
    public class TreeViewModel : UIElementViewModel, IDropTarget
    {
        private MainTree MyTree;

        public ICollectionView TreeObjects { get; set; }
        public string Title { get; set; }


        internal EventArgs e;
        public delegate void ProfileMovedHandler(ProfileViewModel profile, int insertPosition, EventArgs e);
        public event ProfileMovedHandler ProfileMoved;

        public delegate void ActionMovedHandler(ActionViewModel action, int insertPosition, EventArgs e);
        public event ActionMovedHandler ActionMoved;

        public ProfileViewModel CurrentlySelectedProfile { get; set; }

        public static readonly DependencyProperty PSTreeIsDragDropProperty =
            DependencyProperty.Register(nameof(PSTreeIsDragDrop), typeof(bool), typeof(TreeViewModel));

        public bool PSTreeIsDragDrop
        {
            get => (bool)(GetValue(PSTreeIsDragDropProperty));
            set => SetValue(PSTreeIsDragDropProperty, value);
        }

        public TreeViewModel(MainTree myTree)
        {
            MyTree = myTree;
        }

       

        void IDropTarget.DragOver(Melreren.WPF.DragDrop.DropInfo dropInfo)
        {
            // Dropping an item onto itself is excluded, as is any drag that involves the default
            // profile, either as source or target.
            if (dropInfo.Data is ProfileViewModel && dropInfo.TargetItem is ProfileViewModel
                && !((ProfileViewModel)dropInfo.TargetItem).IsDefaultProfile && !((ProfileViewModel)dropInfo.Data).IsDefaultProfile
                && ((ProfileViewModel)dropInfo.Data).IsEnabled && ((ProfileViewModel)dropInfo.TargetItem).IsEnabled
                && dropInfo.Data != dropInfo.TargetItem)
            {

                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }

            if (dropInfo.Data is ActionViewModel && dropInfo.TargetItem is ActionViewModel
                && ((ActionViewModel)dropInfo.Data).IsEnabled && ((ActionViewModel)dropInfo.TargetItem).IsEnabled
                && dropInfo.Data != dropInfo.TargetItem)
            {
                ActionViewModel dragged = dropInfo.Data as ActionViewModel;
                ActionViewModel target = dropInfo.TargetItem as ActionViewModel;
                // Actions may only be reordered within their own profile; a drag onto an action of
                // another profile leaves the adorner and effect unset here.
                if (dragged.ProfileGuid == target.ProfileGuid)
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                }
            }
        }

        void IDropTarget.Drop(Melreren.WPF.DragDrop.DropInfo dropInfo)
        {

            // The default-profile check is repeated here, so dropping that profile never raises
            // ProfileMoved.
            if (dropInfo.Data is ProfileViewModel && !((ProfileViewModel)dropInfo.Data).IsDefaultProfile)
            {
                
                ProfileViewModel pvm = (ProfileViewModel)dropInfo.Data;
                ProfileMoved.Invoke(pvm, dropInfo.InsertIndex, e);
            }

            if (dropInfo.Data is ActionViewModel)
            {
                ActionViewModel dragged = dropInfo.Data as ActionViewModel;
                ActionViewModel target = dropInfo.TargetItem as ActionViewModel;
                // Same-profile rule as in DragOver; a drop onto an action of a different profile
                // raises nothing.
                if (dragged.ProfileGuid == target.ProfileGuid)
                {
                    ActionMoved.Invoke(dragged, dropInfo.InsertIndex, e);
                }
            }
        }
    }
}
