using System;
using System.Collections.ObjectModel;
using System.Linq;
using Bible.Common.Actions;
using Component.BibleView.Configuration;
using Component.BibleView.Controls;
using Component.BibleView.Properties;
using Component.BibleView.ViewPlugin;
using Source.BibleData;

namespace Component.BibleView.Objects
{
    /// <summary>
    /// Holds the open Bible place and keeps every view container's current view in step with it,
    /// its line-wrap setting and its display configuration.
    /// </summary>
    public class ViewDocument
    {
        private ViewDisplayArguments _contentToDisplay;
        private VerseNumber _verseLocation;
        private OpenDocumentEventArgs _openDocArgs;
        private ViewContainer _currentContainer;
        private DisplayConfiguration _displayConfiguration;
        private bool _lineWrap = false;

        /// <summary>
        /// The place shown last; null before anything is shown.
        /// </summary>
        public VerseNumber CurrentVerseLocation
        {
            get
            {
                return _verseLocation;
            }
        }

        /// <summary>
        /// What was shown last; null before anything is shown.
        /// </summary>
        public ViewDisplayArguments LocationDisplayArguments
        {
            get
            {
                return _contentToDisplay;
            }
        }

        /// <summary>
        /// Setting the configuration pushes it into every view, which redraws with it.
        /// </summary>
        public DisplayConfiguration DisplayConfiguration
        {
            get
            {
                return _displayConfiguration;
            }
            set
            {
                _displayConfiguration = value;
                foreach (ViewContainer container in ViewContainers)
                {
                    container.CurrentView.DisplayConfiguration = value;
                }
            }
        }

        internal bool LineWrap
        {
            get
            {
                return _lineWrap;
            }
            set
            {
                foreach (ViewContainer container in ViewContainers)
                {
                    container.CurrentView.LineWrap = value;
                }
                _lineWrap = value;
            }
        }

        public Collection<ViewContainer> ViewContainers { get; private set; }

        internal ViewDocument()
        {
            this.ViewContainers = new Collection<ViewContainer>();
        }

        /// <summary>
        /// Creates a container with a view of the given type, copies the current line-wrap and
        /// display configuration into it, registers it and makes it the current container.
        /// </summary>
        internal ViewContainer CreateViewContainer(Type useView)
        {
            _currentContainer = new ViewContainer(this);
            _currentContainer.CurrentViewType = useView;

            try
            {
                // BeginInit/EndInit bracket the settings so the view applies them as one change.
                _currentContainer.CurrentView.BeginInit();
                _currentContainer.CurrentView.LineWrap = _lineWrap;
                _currentContainer.CurrentView.DisplayConfiguration = this.DisplayConfiguration;
            }
            finally
            {
                _currentContainer.CurrentView.EndInit();
            }

            ViewContainers.Add(_currentContainer);
            return _currentContainer;
        }

        /// <summary>
        /// Removes the container; when it was the current one, the last remaining container
        /// becomes current.
        /// </summary>
        internal void RemoveViewContainer(ViewContainer container)
        {
            ViewContainers.Remove(container);
            if (container == _currentContainer)
            {
                _currentContainer = ViewContainers.LastOrDefault();
            }
        }

        internal void SetActiveViewContainer(ViewContainer container)
        {
            if (ViewContainers.Contains(container))
            {
                _currentContainer = container;
            }
            else
            {
                // Only containers created by this document may become active.
                throw new ArgumentException(Resources.IncorrectContainerError);
            }
        }

        internal ViewContainer GetCurrent()
        {
            return _currentContainer;
        }

        /// <summary>
        /// Shows the chapter of the opened place in the selected translations in every container.
        /// Documents that are not a VerseNumber, and places whose book no selected translation
        /// has, leave the shown text as it is.
        /// </summary>
        internal void ShowBibleText(Collection<BibleInfo> selectedBibles, OpenDocumentEventArgs openDocArgs)
        {
            VerseNumber currentVerseLocation = openDocArgs.Document as VerseNumber;
            if (currentVerseLocation == null)
            {
                return;
            }

            ViewDisplayArguments contentToDisplay = new ViewDisplayArguments(selectedBibles, openDocArgs);
            if (contentToDisplay.ChaptersInTranslations.Count == 0 || contentToDisplay.ChaptersInTranslations[0].BibleBook == null)
            {
                return;
            }

            _openDocArgs = openDocArgs;
            _verseLocation = currentVerseLocation;
            _contentToDisplay = contentToDisplay;

            foreach (ViewContainer container in ViewContainers)
            {
                container.CurrentView.ShowBibleText(_contentToDisplay);

                // Tab title: a parent with a writable Title property gets the place's name.
                var propInfo = container.Parent?.GetType().GetProperty("Title");
                propInfo?.SetValue(container.Parent, currentVerseLocation.ToString(false), null);
            }
        }

        /// <summary>
        /// Replacing the view type creates a fresh view, so line wrap, configuration and the last
        /// shown text are reapplied to it.
        /// </summary>
        internal void SwitchViewForCurrentContainer(Type newViewType)
        {
            if (_currentContainer != null)
            {
                _currentContainer.CurrentViewType = newViewType;
                _currentContainer.CurrentView.BeginInit();
                _currentContainer.CurrentView.LineWrap = _lineWrap;
                _currentContainer.CurrentView.DisplayConfiguration = this.DisplayConfiguration;
                _currentContainer.CurrentView.EndInit();
                _currentContainer.CurrentView.ShowBibleText(_contentToDisplay);
            }
        }

        /// <summary>
        /// Reads the shown place again in the translations selected now, and shows it in every
        /// container (a new one included).
        /// </summary>
        internal void RefreshViews()
        {
            if (_openDocArgs != null)
            {
                ShowBibleText(BibleInfo.GetSelectedBibles(), _openDocArgs);
            }
        }
    }
}
