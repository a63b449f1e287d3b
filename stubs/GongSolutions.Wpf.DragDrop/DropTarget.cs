// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the drop handler interface, what it
// is told about a drag, and the default handler that moves the dragged item between bound lists.

using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Decides over drops on a drop target: DragOver sets the effect (None refuses), Drop does it.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>
    /// Where a drag comes from.
    /// </summary>
    public interface IDragInfo
    {
        /// <summary>
        /// The items source of the list that holds the dragged item.
        /// </summary>
        IEnumerable SourceCollection { get; }
    }

    /// <summary>
    /// A drag over a drop target.
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>
        /// The dragged item.
        /// </summary>
        object Data { get; }

        IDragInfo DragInfo { get; }

        /// <summary>
        /// The items source that the item would go into: the list under the mouse, or the children
        /// of the tree item whose middle is under it.
        /// </summary>
        IEnumerable TargetCollection { get; }

        /// <summary>
        /// Index in TargetCollection before which the item would go.
        /// </summary>
        int InsertIndex { get; }

        Type DropTargetAdorner { get; set; }

        DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// The drop markers a handler can ask for.
    /// </summary>
    public static class DropTargetAdorners
    {
        /// <summary>
        /// A marker at the insert position. The stand-in draws none; the move cursor shows the drop.
        /// </summary>
        public static Type Insert
        {
            get { return typeof(DropTargetAdorners); }
        }
    }

    internal class DragInfo : IDragInfo
    {
        public IEnumerable SourceCollection { get; set; }

        public object SourceItem { get; set; }

        /// <summary>
        /// The dragged item's container, so that a tree item is never dropped into itself.
        /// </summary>
        public DependencyObject VisualSourceItem { get; set; }

        public UIElement VisualSource { get; set; }

        public Point DragStartPosition { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; set; }

        public IDragInfo DragInfo { get; set; }

        public IEnumerable TargetCollection { get; set; }

        public int InsertIndex { get; set; }

        public Type DropTargetAdorner { get; set; }

        public DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// Used where no DropHandler is set: moves the item from its list into the target list.
    /// </summary>
    internal class DefaultDropHandler : IDropTarget
    {
        public void DragOver(IDropInfo dropInfo)
        {
            IList target = dropInfo.TargetCollection as IList;
            IList source = dropInfo.DragInfo.SourceCollection as IList;
            if (target != null && source != null && !target.IsReadOnly && !source.IsReadOnly)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            IList source = (IList)dropInfo.DragInfo.SourceCollection;
            IList target = (IList)dropInfo.TargetCollection;
            int oldIndex = source.IndexOf(dropInfo.Data);
            int insertIndex = dropInfo.InsertIndex;

            // Within one list the item's own place is freed first.
            if (source == target && oldIndex < insertIndex)
            {
                insertIndex--;
            }

            source.RemoveAt(oldIndex);
            target.Insert(Math.Min(insertIndex, target.Count), dropInfo.Data);
        }
    }
}
