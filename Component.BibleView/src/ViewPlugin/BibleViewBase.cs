using System.Windows.Controls;
using Bible.Module.Common.Plugin.Commands;
using Component.BibleView.Configuration;

namespace Component.BibleView.ViewPlugin
{
    /// <summary>
    /// Base of the Bible view plug-ins (columns, interlinear rows, table). Each view derives from it
    /// directly, as the plug-in loader finds the views by their direct base class. A change of
    /// line wrap or display configuration redraws the view; between BeginInit and EndInit the
    /// changes are applied together at EndInit.
    /// </summary>
    public abstract class BibleViewBase : UserControl
    {
        #region Private fields

        private bool _lineWrap;
        private DisplayConfiguration _displayConfiguration;
        private bool _isInInit;
        private bool _refreshPending;

        #endregion

        #region Properties

        /// <summary>
        /// The toolbar button that switches the current view container to this view type.
        /// </summary>
        public abstract CommandToolItem ActivatingButton { get; }

        /// <summary>
        /// Whether long lines wrap; off gives a fixed wide page.
        /// </summary>
        public bool LineWrap
        {
            get
            {
                return _lineWrap;
            }
            set
            {
                _lineWrap = value;
                RefreshView();
            }
        }

        /// <summary>
        /// The fonts and colours of the view.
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
                RefreshView();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the chapter of the arguments in all its translations; null clears the view.
        /// </summary>
        public abstract void ShowBibleText(ViewDisplayArguments viewDisplayArgs);

        /// <summary>
        /// Redraws the last shown arguments with the current settings.
        /// </summary>
        public abstract void OnRefreshView();

        public override void BeginInit()
        {
            base.BeginInit();
            _isInInit = true;
        }

        public override void EndInit()
        {
            base.EndInit();
            _isInInit = false;
            if (_refreshPending)
            {
                _refreshPending = false;
                OnRefreshView();
            }
        }

        #endregion

        #region Private methods

        private void RefreshView()
        {
            if (_isInInit)
            {
                _refreshPending = true;
            }
            else
            {
                OnRefreshView();
            }
        }

        #endregion
    }
}
