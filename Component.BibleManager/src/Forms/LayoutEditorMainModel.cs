using System.Collections.ObjectModel;
using Component.BibleManager.Data;
using Component.BibleManager.DockPanel;

namespace Component.BibleManager.Forms
{
    /// <summary>
    /// The layout editor's data: the layout tree and the books not placed in it.
    /// </summary>
    public class LayoutEditorMainModel
    {
        #region Properties

        public ObservableCollection<BibleNode> BibleNodes { get; private set; }


        public ObservableCollection<BibleNode> BibleBooksList { get; private set; }

        #endregion


        public LayoutEditorMainModel()
        {
            BibleNodes     = new ObservableCollection<BibleNode>();
            BibleBooksList = new ObservableCollection<BibleNode>();
        }


        /// <summary>
        /// Puts the unplaced books back in Bible order.
        /// </summary>
        public void SortBibleBooksItems()
        {
            BibleBooksList.BubbleSort();
        }
    }
}
