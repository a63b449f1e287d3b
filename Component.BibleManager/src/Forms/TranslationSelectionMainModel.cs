/*
 * View model holding two lists of Bibles, selected and available, and handling drag and drop
 * through the GongSolutions IDropTarget interface. A dropped Bible is moved from its source list
 * to the drop position, within one list or across lists.
 */
using System.Collections.ObjectModel;
using Source.BibleData;
using GongSolutions.Wpf.DragDrop;
using System.Windows;

namespace Component.BibleManager.Forms
{


    public class TranslationSelectionMainModel : IDropTarget
    {
        #region Properties

        public ObservableCollection<BibleInfo> SelectedBibles { get; set; }


        public ObservableCollection<BibleInfo> AvailableBibles { get; set; }

        #endregion


        public TranslationSelectionMainModel()
        {
            SelectedBibles  = new ObservableCollection<BibleInfo>();
            AvailableBibles = new ObservableCollection<BibleInfo>();
        }


        void IDropTarget.DragOver( IDropInfo dropInfo )
        {
            // Every drag over either list is accepted as a move and shown with an insertion
            // marker.
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
        }


        /// <summary>
        /// Removes before inserting; within one list a later index shifts down by the freed place.
        /// </summary>
        void IDropTarget.Drop( IDropInfo dropInfo )
        {
            BibleInfo obj = (BibleInfo) dropInfo.Data;
            ObservableCollection<BibleInfo> source = (ObservableCollection<BibleInfo>) dropInfo.DragInfo.SourceCollection;
            ObservableCollection<BibleInfo> target = (ObservableCollection<BibleInfo>) dropInfo.TargetCollection;
            // The casts require the dragged data to be a BibleInfo and both collections to be
            // ObservableCollection<BibleInfo>. Example: moving item 1 to InsertIndex 4 in the same
            // list inserts it at 3, so it lands before the item that was at 4.
            int insertIndex = source == target && source.IndexOf( obj ) < dropInfo.InsertIndex ? dropInfo.InsertIndex - 1 : dropInfo.InsertIndex;
            source.Remove( obj );
            target.Insert( insertIndex, obj );
        }
    }
}
