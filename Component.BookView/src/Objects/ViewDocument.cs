/*
 * Links one opened book location to the containers that display it and keeps the display
 * configuration, line-wrap flag and last display arguments that all its views share. ShowBookText
 * builds display arguments from an open request and pushes them to each container's view, also
 * setting each tab's title. Configuration and line-wrap changes go to all containers at once. One
 * container is tracked as current, the one most recently created or activated, and
 * SwitchViewForCurrentContainer replaces only its view, reapplying the shared settings and last
 * arguments to the new view.
 */
using Bible.Common.Actions;
using Component.BookView.Configuration;
using Component.BookView.Controls;
using Component.BookView.Properties;
using Component.BookView.ViewPlugin;
using Source.BookData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Component.BookView.Objects
{
    public class ViewDocument
    {
        /// <summary>
        /// Last arguments sent to the views, replayed when the current container switches view
        /// type; null until a book location has been shown.
        /// </summary>
        private ViewDisplayArguments _contentToDisplay;
        private BookLocation _bookLocation;
        private OpenDocumentEventArgs _openDocArgs;
        private ViewContainer _currentContainer;
        private DisplayConfiguration _displayConfiguration;
        private bool _lineWrap = false;

        /// <summary>
        /// Returns the current book location
        /// </summary>
        public BookLocation CurrentBookLocation
        {
            get
            {
                return _bookLocation;
            }
        }
        public DisplayConfiguration DisplayConfiguration
        {
            get
            {
                return _displayConfiguration;
            }
            set
            {
                _displayConfiguration = value;
                RefreshViews();
            }
        }
        /// <summary>
        /// The value is pushed to each container's view before it is stored, and
        /// CreateViewContainer applies the stored value to views created later.
        /// </summary>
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
        /// Setting CurrentViewType creates the view instance, so the settings below must come after
        /// it. BeginInit and EndInit bracket them, and finally makes sure EndInit runs even if a
        /// setter throws. The new container becomes current.
        /// </summary>
        internal ViewContainer CreateViewContainer(Type useView)
        {
            _currentContainer = new ViewContainer(this);
            _currentContainer.CurrentViewType = useView;

            try{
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
        /// The current container is cleared only when the last container is removed.
        /// </summary>
        internal void RemoveViewContainer(ViewContainer container)
        {
            ViewContainers.Remove(container);
            if (ViewContainers.Count == 0)
            {
                _currentContainer = null;
            }
        }

        internal void SetActiveViewContainer(ViewContainer container)
        {
            // Only containers already in this document can become current; any other container
            // makes this throw ArgumentException.
            if (ViewContainers.Contains(container))
            {
                _currentContainer = container;
            }
            else
            {
                throw new ArgumentException(Resources.IncorrectContainerError);
            }
        }

        internal ViewContainer GetCurrent()
        {
            return _currentContainer;
        }
        internal void ShowBookText(OpenDocumentEventArgs openDocArgs)
        {
            // Requests whose document is not a BookLocation are ignored and leave all stored state
            // unchanged.
            BookLocation currentBookLocation = openDocArgs.Document as BookLocation;
            if (currentBookLocation != null)
            {
                _openDocArgs = openDocArgs;
                _bookLocation = currentBookLocation;
                _contentToDisplay = new ViewDisplayArguments();
                _contentToDisplay.TheBookLocation = _bookLocation;
                _contentToDisplay.RegExTextSelection = openDocArgs.RegExTextSelection;
                OpenBookDocumentEventArgs specBookOpenArgs = openDocArgs as OpenBookDocumentEventArgs;
                // A selection is taken only from the book-specific arguments, and only when one is
                // set.
                if (specBookOpenArgs != null && specBookOpenArgs.SomethingToSelect != null)
                {
                    _contentToDisplay.SomethingToSelect = specBookOpenArgs.SomethingToSelect;
                }

                foreach (ViewContainer container in ViewContainers)
                {
                    container.CurrentView.ShowBookText(_contentToDisplay);

                    //set tab title
                    Type parentType = container.Parent.GetType();
                    // The parent is inspected through reflection, so any host with a Title
                    // property gets the book's title, and hosts without one are skipped by the
                    // null-conditional call.
                    var propInfo = parentType.GetProperty("Title");
                    propInfo?.SetValue(container.Parent, currentBookLocation.GetBookInfo().Title, null);
                }
            }
        }

        /// <summary>
        /// Changing the view type builds a new view, so line wrap, configuration and the last
        /// displayed content are set on it again; nothing happens when no container is current.
        /// </summary>
        internal void SwitchViewForCurrentContainer(Type newViewType)
        {
            if (_currentContainer != null)
            {
                _currentContainer.CurrentViewType = newViewType;
                _currentContainer.CurrentView.LineWrap = _lineWrap;
                _currentContainer.CurrentView.DisplayConfiguration = this.DisplayConfiguration;
                _currentContainer.CurrentView.ShowBookText(_contentToDisplay);
            }

        }

        /// <summary>
        /// Called by the DisplayConfiguration setter; BeginInit and EndInit bracket the
        /// configuration change on each view.
        /// </summary>
        internal void RefreshViews()
        {
            foreach (ViewContainer container in this.ViewContainers)
            {
                container.CurrentView.BeginInit();
                container.CurrentView.DisplayConfiguration = this.DisplayConfiguration;
                container.CurrentView.EndInit();
            }
        }
    }
}
