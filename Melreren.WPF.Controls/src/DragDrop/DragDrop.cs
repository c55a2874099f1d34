/*
 * Dragging and dropping runs through static handlers that the two attached properties subscribe. A
 * left press records the item under the pointer and the press position in shared static fields.
 * Moving past the system drag distance starts a move drag of that item. Over a target, GetDropInfo
 * locates the item container under the pointer, the DataContext's IDropTarget.DragOver sets the
 * effect and adorner, and one insert adorner is kept. On drop, DragOver is asked again and Drop
 * runs only if an effect was allowed. Because the fields are static, all elements share one drag
 * at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Melreren.WPF.DragDrop
{
    /// <summary>
    /// A view model that decides where dragged items may go, and moves them when dropped.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(DropInfo dropInfo);
        void Drop(DropInfo dropInfo);
    }

    /// <summary>
    /// What is dragged (Data) over which item (TargetItem) and where it would be inserted in the
    /// target's list. DragOver sets Effects and the adorner to show.
    /// </summary>
    public class DropInfo
    {
        public object Data { get; internal set; }
        public object TargetItem { get; internal set; }
        /// <summary>
        /// This is the target container's index in its own parent ItemsControl, or 0 when there is
        /// no container or parent. The generator returns -1 for a container it doesn't own.
        /// </summary>
        public int InsertIndex { get; internal set; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }
        /// <summary>
        /// This is the element the adorner is drawn on, or null when the pointer is over no item.
        /// </summary>
        internal FrameworkElement TargetContainer;
    }

    public static class DropTargetAdorners
    {
        /// <summary>
        /// A line above the item the dragged one will be inserted before.
        /// </summary>
        public static readonly Type Insert = typeof(InsertAdorner);
    }

    internal class InsertAdorner : Adorner
    {
        public InsertAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // Not hit-testable, so drag events reach the item beneath the line.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A 2-pixel gray line runs across the element's full width at its top edge.
            drawingContext.DrawLine(new Pen(Brushes.Gray, 2), new Point(0, 0), new Point(AdornedElement.RenderSize.Width, 0));
        }
    }

    /// <summary>
    /// Attached properties that make an ItemsControl (the profile tree) a drag source and a drop
    /// target. The drop target's DataContext must be an IDropTarget.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDropTargetChanged));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }

        static Point dragStart;
        static object dragData;
        static Adorner adorner;

        static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            // Removing the handlers first means that setting true twice still leaves one
            // subscription, and setting false leaves none.
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDragLeave += DropTarget_PreviewDragLeave;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        static FrameworkElement ItemContainer(object originalSource)
        {
            var source = originalSource as DependencyObject;
            while (source != null && !(source is TreeViewItem || source is ListBoxItem))
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            return source as FrameworkElement;
        }

        static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var container = ItemContainer(e.OriginalSource);
            // A press outside any item records null, so the following moves start no drag.
            dragData = container == null ? null : container.DataContext;
            dragStart = e.GetPosition((IInputElement)sender);
        }

        static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (dragData == null || e.LeftButton != MouseButtonState.Pressed) return;
            Vector moved = e.GetPosition((IInputElement)sender) - dragStart;
            if (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                object data = dragData;
                // The field is cleared before DoDragDrop, which blocks until the drag ends, so a
                // single press starts at most one drag.
                dragData = null;
                // The data is stored under the object type, the same key GetDropInfo reads it back
                // with.
                System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(typeof(object), data), DragDropEffects.Move);
            }
        }

        static DropInfo GetDropInfo(object sender, DragEventArgs e)
        {
            var container = ItemContainer(e.OriginalSource);
            // Effects starts as None, so with no IDropTarget, or a DragOver that sets nothing, the
            // drag is refused.
            var info = new DropInfo { Data = e.Data.GetData(typeof(object)), Effects = DragDropEffects.None, TargetContainer = container };
            if (container != null)
            {
                info.TargetItem = container.DataContext;
                var parent = ItemsControl.ItemsControlFromItemContainer(container);
                info.InsertIndex = parent == null ? 0 : parent.ItemContainerGenerator.IndexFromContainer(container);
            }
            return info;
        }

        static void RemoveAdorner()
        {
            if (adorner != null)
            {
                // The layer may already be gone, in which case there is nothing to remove from.
                AdornerLayer.GetAdornerLayer(adorner.AdornedElement)?.Remove(adorner);
                adorner = null;
            }
        }

        static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            var target = ((FrameworkElement)sender).DataContext as IDropTarget;
            var info = GetDropInfo(sender, e);
            if (target != null) target.DragOver(info);
            e.Effects = info.Effects;
            // The old adorner is always removed before a new one is added, so at most one is
            // shown.
            RemoveAdorner();
            if (info.DropTargetAdorner == DropTargetAdorners.Insert && info.TargetContainer != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(info.TargetContainer);
                if (layer != null) layer.Add(adorner = new InsertAdorner(info.TargetContainer));
            }
            e.Handled = true;
        }

        static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var target = ((FrameworkElement)sender).DataContext as IDropTarget;
            var info = GetDropInfo(sender, e);
            if (target != null)
            {
                // DragOver runs again on drop, so Drop only receives positions that DragOver
                // accepts.
                target.DragOver(info);
                if (info.Effects != DragDropEffects.None) target.Drop(info);
            }
            e.Handled = true;
        }
    }
}
