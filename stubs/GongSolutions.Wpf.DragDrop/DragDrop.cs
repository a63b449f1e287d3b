// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the attached properties that make an
// ItemsControl (ListBox, TreeView) a drag source and a drop target, over WPF's own drag and drop.

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Items of a drag source can be dragged onto a drop target, where its DropHandler (else the
    /// default handler, which moves the item between the bound lists) is asked and does the drop.
    /// </summary>
    public static class DragDrop
    {
        #region Attached properties

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Name of the data that carries the drag within the program.
        /// </summary>
        private const string DATA_FORMAT = "GongSolutions.Wpf.DragDrop";

        private static readonly IDropTarget _defaultDropHandler = new DefaultDropHandler();

        /// <summary>
        /// The item under the mouse when the left button went down; null when no drag can start.
        /// </summary>
        private static DragInfo _dragInfo;

        #endregion

        #region Drag source

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragInfo = null;
            ItemsControl source = (ItemsControl)sender;
            DependencyObject container = GetItemContainer(source, e.OriginalSource as DependencyObject);
            if (container != null)
            {
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
                _dragInfo = new DragInfo
                {
                    SourceCollection = owner.ItemsSource,
                    SourceItem = owner.ItemContainerGenerator.ItemFromContainer(container),
                    VisualSourceItem = container,
                    VisualSource = source,
                    DragStartPosition = e.GetPosition(source)
                };
            }
        }

        /// <summary>
        /// Once the mouse has moved far enough with the button down, the item is dragged.
        /// </summary>
        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragInfo == null || _dragInfo.VisualSource != sender || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Vector distance = e.GetPosition(_dragInfo.VisualSource) - _dragInfo.DragStartPosition;
            if (Math.Abs(distance.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(distance.Y) >= SystemParameters.MinimumVerticalDragDistance)
            {
                DragInfo dragInfo = _dragInfo;
                _dragInfo = null;
                System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, new DataObject(DATA_FORMAT, dragInfo), DragDropEffects.Move);
            }
        }

        #endregion

        #region Drop target

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = CreateDropInfo((ItemsControl)sender, e);
            e.Effects = DragDropEffects.None;
            if (dropInfo != null)
            {
                GetHandler((UIElement)sender).DragOver(dropInfo);
                e.Effects = dropInfo.Effects;
            }

            e.Handled = true;
        }

        /// <summary>
        /// The handler is asked once more at the drop point, and drops only what it accepts.
        /// </summary>
        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = CreateDropInfo((ItemsControl)sender, e);
            if (dropInfo != null)
            {
                IDropTarget handler = GetHandler((UIElement)sender);
                handler.DragOver(dropInfo);
                if (dropInfo.Effects != DragDropEffects.None)
                {
                    handler.Drop(dropInfo);
                }
            }

            e.Handled = true;
        }

        private static IDropTarget GetHandler(UIElement target)
        {
            return GetDropHandler(target) ?? _defaultDropHandler;
        }

        /// <summary>
        /// Null when the drag is not one of these items or would put a tree item into itself. Over
        /// the middle half of a tree item's header the item goes into that item's children; over
        /// another item before or after it; elsewhere at the end of the target's list.
        /// </summary>
        private static DropInfo CreateDropInfo(ItemsControl target, DragEventArgs e)
        {
            DragInfo dragInfo = e.Data.GetData(DATA_FORMAT) as DragInfo;
            if (dragInfo == null)
            {
                return null;
            }

            DropInfo dropInfo = new DropInfo { Data = dragInfo.SourceItem, DragInfo = dragInfo, TargetCollection = target.ItemsSource, InsertIndex = target.Items.Count };
            DependencyObject container = GetItemContainer(target, e.OriginalSource as DependencyObject);
            if (container != null)
            {
                if (IsSelfOrDescendant(container, dragInfo.VisualSourceItem))
                {
                    return null;
                }

                FrameworkElement header = (FrameworkElement)container;
                TreeViewItem treeViewItem = container as TreeViewItem;
                if (treeViewItem != null && treeViewItem.Template != null)
                {
                    header = treeViewItem.Template.FindName("PART_Header", treeViewItem) as FrameworkElement ?? header;
                }

                double y = e.GetPosition(header).Y;
                if (treeViewItem != null && y > header.ActualHeight / 4 && y < header.ActualHeight * 3 / 4)
                {
                    dropInfo.TargetCollection = treeViewItem.ItemsSource;
                    dropInfo.InsertIndex = treeViewItem.Items.Count;
                }
                else
                {
                    ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
                    dropInfo.TargetCollection = owner.ItemsSource;
                    dropInfo.InsertIndex = owner.ItemContainerGenerator.IndexFromContainer(container) + (y > header.ActualHeight / 2 ? 1 : 0);
                }
            }

            return dropInfo;
        }

        #endregion

        #region Visual tree

        /// <summary>
        /// The nearest item container (ListBoxItem, TreeViewItem) of the element inside the
        /// control; null when the element is not in an item.
        /// </summary>
        private static DependencyObject GetItemContainer(ItemsControl itemsControl, DependencyObject element)
        {
            while (element != null && element != itemsControl)
            {
                if (element is Visual && ItemsControl.ItemsControlFromItemContainer(element) != null)
                {
                    return element;
                }

                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return null;
        }

        private static bool IsSelfOrDescendant(DependencyObject element, DependencyObject ancestor)
        {
            while (element != null)
            {
                if (element == ancestor)
                {
                    return true;
                }

                element = VisualTreeHelper.GetParent(element);
            }

            return false;
        }

        #endregion
    }
}
