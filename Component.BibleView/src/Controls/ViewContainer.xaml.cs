using System;
using System.Windows.Controls;
using Component.BibleView.Objects;
using Component.BibleView.ViewPlugin;

namespace Component.BibleView.Controls
{
    /// <summary>
    /// The tab of one Bible view document: it holds one view, whose type can be swapped in place.
    /// </summary>
    public partial class ViewContainer : UserControl
    {
        /// <summary>
        /// Type of the current view; setting it replaces the view by a new one of that type.
        /// </summary>
        public Type CurrentViewType
        {
            get
            {
                return CurrentView == null ? null : CurrentView.GetType();
            }
            set
            {
                ReplaceOldDisplayViewWithNewOne(value);
            }
        }

        /// <summary>
        /// The view, the only child of the root Grid; null before a type is set.
        /// </summary>
        public BibleViewBase CurrentView
        {
            get
            {
                Grid grid = (Grid)this.Content;
                return grid.Children.Count == 0 ? null : (BibleViewBase)grid.Children[0];
            }
        }

        public ViewDocument ParentViewDocument { get; private set; }

        public ViewContainer(ViewDocument document)
        {
            this.ParentViewDocument = document;
            InitializeComponent();
        }

        internal void ReplaceOldDisplayViewWithNewOne(Type viewType)
        {
            BibleViewBase view = (BibleViewBase)Activator.CreateInstance(viewType);
            // NaN width and height let the view fill the container.
            view.Width = double.NaN;
            view.Height = double.NaN;
            ((Grid)this.Content).Children.Clear();
            ((Grid)this.Content).Children.Add(view);
        }
    }
}
