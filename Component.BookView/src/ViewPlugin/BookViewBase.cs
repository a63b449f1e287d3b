using System.Windows.Controls;
using Bible.Module.Common.Plugin.Commands;
using Component.BookView.Configuration;

namespace Component.BookView.ViewPlugin
{
    /// <summary>
    /// Base of the book view plug-ins: a view shows a chapter with the display configuration and
    /// line wrap it is given, and shows it again whenever either changes. Changes made between
    /// BeginInit and EndInit redraw once, at EndInit.
    /// </summary>
    public abstract class BookViewBase : UserControl
    {
        #region Private Variables

        private DisplayConfiguration _displayConfiguration;
        private bool _lineWrap;
        private bool _initialising;

        #endregion

        #region Properties

        /// <summary>
        /// The tool bar button that switches the current view container to this view.
        /// </summary>
        public abstract CommandToolItem ActivatingButton { get; }

        public DisplayConfiguration DisplayConfiguration
        {
            get { return _displayConfiguration; }
            set
            {
                _displayConfiguration = value;
                RefreshView();
            }
        }

        public bool LineWrap
        {
            get { return _lineWrap; }
            set
            {
                _lineWrap = value;
                RefreshView();
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Shows the last shown text again, with the current settings.
        /// </summary>
        public abstract void OnRefreshView();

        public abstract void ShowBookText(ViewDisplayArguments viewDisplayArgs);

        public override void BeginInit()
        {
            base.BeginInit();
            _initialising = true;
        }

        public override void EndInit()
        {
            base.EndInit();
            _initialising = false;
            OnRefreshView();
        }

        #endregion

        #region Private Functions

        private void RefreshView()
        {
            if (!_initialising)
            {
                OnRefreshView();
            }
        }

        #endregion
    }
}
