using Bible.Common;
using Bible.Common.Data;
using Bible.Module.Common.Plugin.Configuration;
using Component.SearchResults.Properties;
using System.Windows.Controls;
using System.Windows;

namespace Component.SearchResults.Controls
{
    /// <summary>
    /// Interaction logic for SearchPanelConfig.xaml
    /// </summary>
    public partial class SearchPanelConfig : UserControl, IConfigurationPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchPanelConfig" /> class.
        /// </summary>
        public SearchPanelConfig()
        {
            InitializeComponent();
            // The store holds a 1-based panel count and the combo index is 0-based, so a stored 3
            // selects index 2, the item showing "3".
            _cmbPanelCount.SelectedIndex = (int)SettingsBucket.DataBucket["SearchResultPanelCount"] - 1;
        }

        /// <summary>
        /// Called to retrieve the title of the configuration page.
        /// </summary>
        /// <value>The configuration title.</value>
        /// <returns>The title of the configuration page of interest. This
        /// is expected to be shown in a treeview like layout</returns>
        public string ConfigurationTitle
        {
            get { return Properties.Resources.SearchResultConfigTitle; }
        }

        /// <summary>
        /// This value is shown beneath the name the plugin designer 
        /// entered in the manifest when displaying a list of plugins.
        /// </summary>
        /// <value>The shortcut button name.</value>
        public string ShortcutButtonName
        {
            get { return Properties.Resources.SearchResultConfigButtonName; }
        }

        /// <summary>
        /// This value is a small bit of help text that usually describes
        /// what this page is used for.  It may contain multiple lines.
        /// </summary>
        /// <value>The help information.</value>
        public string HelpInformation
        {
            get { return Properties.Resources.SearchResultConfigHelpText; }
        }

        /// <summary>
        /// This value is an image that represents what this page is used for.
        /// The image dimensions are 32x32.
        /// </summary>
        /// <value>The help image.</value>
        public System.Windows.Media.ImageSource HelpImage
        {
            get { return CommonFunctions.GetImage(Properties.Resources.Search_Folder16); }
        }

        /// <summary>
        /// Called when the configuration is cancelled.
        /// </summary>
        public void ConfigurationCancelled()
        {
        }

        /// <summary>
        /// Called when the configuration is accepted.
        /// </summary>
        public void ConfigurationAccept()
        {
            SaveConfiguration();
        }

        /// <summary>
        /// Called when the configuration is applied.
        /// </summary>
        public void ConfigurationApply()
        {
            // Apply writes the same value as accept. Cancel writes nothing, so the store keeps its
            // last saved count.
            SaveConfiguration();
        }

        /// <summary>
        /// Invoked whenever a dependency property on this element has been
        /// updated. The specific dependency property that changed is reported
        /// in the event data.
        /// </summary>
        /// <param name="e">Event data that will report which dependency
        /// property changed.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Name.Equals("IsVisible") && (bool)e.NewValue)
            {
                // Reloading each time the page is shown drops any unsaved choice left by a cancel
                // and picks up changes made to the store elsewhere. Hiding the page keeps the
                // choice, so that accepting the dialog from another page saves it.
                _cmbPanelCount.SelectedIndex = (int)SettingsBucket.DataBucket["SearchResultPanelCount"] - 1;
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        private void SaveConfiguration()
        {
            // Maps the 0-based index back to a count: index 0 to 3 gives 1 to 4. With nothing
            // selected, the index is -1 and 0 is stored.
            SettingsBucket.DataBucket["SearchResultPanelCount"] = _cmbPanelCount.SelectedIndex + 1;
        }
    }
}
