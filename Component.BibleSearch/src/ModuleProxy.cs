/*
 * Registers the Bible search component with the plugin host: name, author and description come
 * from the resources, the version from the assembly, and the search panel is created on first
 * request.
 */
using Bible.Common;
using Bible.Module.Common.Controls;
using Bible.Module.Common.Plugin;
using Component.BibleSearch.Controls;
using Component.BibleSearch.Properties;
using System.Windows.Media.Imaging;

namespace Component.BibleSearch
{
    public class ModuleProxy: IPluginModule, IPluginInfo, ISearchControl
    {
        #region IPluginModule Members

        public string ModuleName
        {
            get { return Resources.ModuleName; }
        }

        public string ModuleVersion
        {
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        public BitmapImage ModuleImage
        {
            get { return CommonFunctions.GetImage(Resources.Find16); }
        }

        public BitmapImage ModuleImageBig
        {
            get { return CommonFunctions.GetImage(Resources.Find32); }
        }

        public string Author
        {
            get { return Resources.ModuleAuthor; }
        }

        public string Description
        {
            get { return Resources.ModuleDescription; }
        }

        public int LoadSequence
        {
            get { return 600; }
        }

        public BaseSearchControl SearchControl
        {
            // Created on the first read; later reads return the same BibleSearchCtrl.
            get { return _searchControl ?? (_searchControl = new BibleSearchCtrl()); }
        }
        
        /// <summary>
        /// No setup or teardown is done; the control is built lazily by SearchControl.
        /// </summary>
        public void Closing()
        {
        }

        public void Initialize(PluginInitData initData)
        {
        }

        public void Initialized() {}

        #endregion IPluginModule Members

        /// <summary>
        /// Null until SearchControl is first read.
        /// </summary>
        BibleSearchCtrl _searchControl;
    }
}
