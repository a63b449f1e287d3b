using Component.BookView.Objects;
using Component.BookView.ViewPlugin;
using System;
using System.Windows.Controls;

namespace Component.BookView.Controls
{
    /// <summary>
    /// Interaction logic for ViewContainer.xaml
    /// </summary>
    public partial class ViewContainer : UserControl
    {
        /// <summary>
        /// Returns type of the current view
        /// </summary>
        public Type CurrentViewType
        {
            // The view lives as the single child of the root Grid; with no child there is no view
            // type.
            get
            {
                //there is no content, return null
                if (((Grid)this.Content).Children.Count == 0)
                    return null;
                else
                    return ((Grid)this.Content).Children[0].GetType();
            }
            set
            {
                ReplaceOldDisplayViewWithNewOne(value);
            }
        }

        /// <summary>
        /// Returns control containing the current view
        /// </summary>
        public BookViewBase CurrentView
        {
            // Returns null when no view has been set yet, so callers must set CurrentViewType
            // first.
            get
            {
                //there is no content, return null
                if (((Grid)this.Content).Children.Count == 0)
                    return null;
                else
                    return (BookViewBase)((Grid)Content).Children[0];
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
            // The type must have a public parameterless constructor and derive from Control,
            // otherwise this throws before the old view is removed.
            var view = (System.Windows.Controls.Control)Activator.CreateInstance(viewType);
            //remove old
            ((Grid)this.Content).Children.Clear();

            // NaN width and height let the view stretch to fill the container.
            view.Width = double.NaN; view.Height = double.NaN;
            //add new
            ((Grid)this.Content).Children.Add(view);
        }
    }
}
