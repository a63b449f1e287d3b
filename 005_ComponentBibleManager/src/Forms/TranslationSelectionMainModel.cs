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


        /// <summary>
        /// Every drag is allowed as a move with an insert marker, whatever the source or target.
        /// </summary>
        void IDropTarget.DragOver( IDropInfo dropInfo )
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
        }


        /// <summary>
        /// Inserts before removing, so a reorder in the same list can shift the item's old index.
        /// </summary>
        void IDropTarget.Drop( IDropInfo dropInfo )
        {
            BibleInfo obj = (BibleInfo) dropInfo.Data;
            ( (ObservableCollection<BibleInfo>) dropInfo.TargetCollection ).Insert( dropInfo.InsertIndex, obj );
            ( (ObservableCollection<BibleInfo>) dropInfo.DragInfo.SourceCollection ).Remove( obj );
        }
    }
}
