using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Bible.Common;
using Bible.Module.Common.Controls;
using Bible.Module.Common.Plugin;
using Component.BookSearch.Controls;
using Component.BookSearch.Properties;

namespace Component.BookSearch
{
    /// <summary>
    /// Book search module: searches the text of the chosen books.
    /// </summary>
    public class ModuleProxy : IPluginModule, IPluginInfo, ISearchControl
    {
        #region IPluginInfo implementation
        /// <summary>
        /// Gets module default name
        /// </summary>
        public string ModuleName
        {
            // Display name is localized through the resource class, so it follows the current UI
            // culture.
            get { return Resources.ModuleName; }
        }

        /// <summary>
        /// Gets module version
        /// </summary>
        public string ModuleVersion
        {
            // Reports the assembly version, so it changes only when the assembly is rebuilt with a
            // new version number.
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// Gets an image that represents a module.
        /// </summary>
        public BitmapImage ModuleImage
        {
            // Small and large images come from separate resources; both must exist or the lookup
            // returns nothing to convert.
            get { return CommonFunctions.GetImage(Resources.Find16); }
        }

        /// <summary>
        /// Gets an image that represents Module Component in custom view.
        /// </summary>
        public BitmapImage ModuleImageBig
        {
            get { return CommonFunctions.GetImage(Resources.Find32); }
        }

        /// <summary>
        /// Gets Module Component author.
        /// </summary>
        public string Author
        {
            get { return Resources.ModuleAuthor; }
        }

        /// <summary>
        /// Gets a description of the Module Component.
        /// </summary>
        public string Description
        {
            get { return Resources.ModuleDescription; }
        }

        #endregion

        #region IPluginModule implementation
        /// <summary>
        /// Module Component load sequence. Lower values load first.
        /// </summary>
        public int LoadSequence
        {
            // Fixed load order value; lower values load first, so this module loads after any
            // module with a value below 700.
            get { return 700; }
        }

        /// <summary>
        /// Stores Book Catalog search control
        /// </summary>
        BookSearchCtrl _searchControl = null;
        /// <summary>
        /// Gets custom Control that provides work with Instance.
        /// </summary>
        public BaseSearchControl SearchControl
        {
            get
            {
                // The control is built on first access and the same instance is returned
                // afterwards, so its search history and book selection persist across uses.
                if (_searchControl == null)
                    _searchControl = new BookSearchCtrl();

                return _searchControl;
            }
        }

        /// <summary>
        /// Function is called before instance close.
        /// </summary>
        public void Closing()
        {
            // empty
        }

        #endregion

        #region IPlugin implementation

        /// <summary>
        /// Inits instance. Function must be called before any window display.
        /// </summary>
        /// <param name="initData">Data to be passed during Module Component loading.</param>
        public void Initialize(PluginInitData initData)
        {
        }

        /// <summary>
        /// Function is called after all plugins has been initialized. All Messages can be sent.
        /// </summary>
        public void Initialized()
        {
            // empty
        }

        #endregion

    }
}
