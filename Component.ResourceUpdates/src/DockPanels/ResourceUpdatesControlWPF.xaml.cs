using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bible.Common;
using Bible.Common.Actions;
using Bible.Common.Resource;
using Component.ResourceUpdates.Data;

namespace Component.ResourceUpdates.DockPanels
{
    /// <summary>
    /// Panel of the resource updates: the installed resources, the updates that the update location
    /// offers, and the address of that location.
    /// </summary>
    public partial class ResourceUpdatesControlWPF : UserControl
    {
        #region Members

        /// <summary>
        /// The data parts' handlers, each listing and removing the resources of its kind.
        /// </summary>
        private readonly Collection<IResourceHandler> _resourceHandlers = new Collection<IResourceHandler>
        {
            new Source.BibleData.ResourceUpdateHandler(),
            new Source.DictionaryData.ResourceUpdateHandler()
        };

        /// <summary>
        /// Each installed resource with the handler that listed it.
        /// </summary>
        private readonly Dictionary<IStudyResource, IResourceHandler> _installedResources = new Dictionary<IStudyResource, IResourceHandler>();

        private UpdatesConfiguration _configuration = new UpdatesConfiguration();

        /// <summary>
        /// The location whose catalogue the updates list shows; null until one is read.
        /// </summary>
        private String _catalogueLocation;

        #endregion Members

        public ResourceUpdatesControlWPF()
        {
            InitializeComponent();
            ShowCurrentResources();
        }

        #region Properties

        /// <summary>
        /// True once updates were applied: the module then starts the update manager at exit.
        /// </summary>
        public bool HasRunUpdate { get; private set; }

        private static String DownloadFolder
        {
            get { return Path.Combine(CommonFunctions.GetApplicationRootFolder(), ModuleProxy.DOWNLOAD_FOLDER); }
        }

        #endregion Properties

        #region Methods

        public void SetPanelConfiguration(UpdatesConfiguration configuration)
        {
            _configuration = configuration;
            _serverLocation.Text = configuration.UpdateProviderLocation;
        }

        /// <summary>
        /// The settings with the update location as edited on the server connection tab.
        /// </summary>
        public UpdatesConfiguration GetPanelConfiguraiton()
        {
            _configuration.UpdateProviderLocation = _serverLocation.Text;
            return _configuration;
        }

        /// <summary>
        /// Lists the installed resources and offers their languages in the filter.
        /// </summary>
        private void ShowCurrentResources()
        {
            _installedResources.Clear();
            foreach (IResourceHandler handler in _resourceHandlers)
            {
                foreach (IStudyResource resource in handler.FindAvailableResources())
                {
                    _installedResources[resource] = handler;
                }
            }

            _languageFilter.Items.Clear();
            _languageFilter.Items.Add(Properties.Resources.NoFilteringTextOption);
            foreach (String language in _installedResources.Keys.Select(r => r.Language).Where(l => !String.IsNullOrEmpty(l)).Distinct())
            {
                _languageFilter.Items.Add(language);
            }
            // The selection fills the list (_languageFilter_SelectionChanged).
            _languageFilter.SelectedIndex = 0;
        }

        #endregion Methods

        #region Event Handlers

        private void _languageFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            String language = _languageFilter.SelectedIndex > 0 ? (String)_languageFilter.SelectedItem : null;
            _currentResources.ItemsSource = _installedResources.Keys.Where(r => language == null || r.Language == language).ToList();
        }

        private void _removeButton_Click(object sender, RoutedEventArgs e)
        {
            IStudyResource resource = _currentResources.SelectedItem as IStudyResource;
            if (resource != null)
            {
                try
                {
                    _installedResources[resource].RemoveResource(resource.SourcePath);
                }
                catch (Exception ex)
                {
                    MessengerInfoMessage.SendExceptionMessage(this, ex);
                }
                ShowCurrentResources();
            }
        }

        /// <summary>
        /// Opening the updates tab reads the catalogue of the update location, once per location.
        /// </summary>
        private async void _tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The lists inside the tabs raise this event too.
            if (e.OriginalSource == _tabControl && _tabControl.SelectedItem == _updatesTab && _catalogueLocation != _serverLocation.Text)
            {
                _catalogueLocation = _serverLocation.Text;
                try
                {
                    _updates.ItemsSource = await ResourceUpdatesManager.FindUpdatesAsync(_catalogueLocation, DownloadFolder, _installedResources.Keys.ToList());
                }
                catch (Exception ex)
                {
                    _catalogueLocation = null;
                    MessengerInfoMessage.SendExceptionMessage(this, ex);
                }
            }
        }

        /// <summary>
        /// Downloads the selected packages into the download folder, one after another.
        /// </summary>
        private async void _getButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (ResourceUpdate update in _updates.SelectedItems.Cast<ResourceUpdate>().ToList())
            {
                try
                {
                    await ResourceUpdatesManager.DownloadAsync(_catalogueLocation, update.FileName, DownloadFolder, new Progress<int>(p => update.Progress = p));
                    update.Progress = 100;
                }
                catch (Exception ex)
                {
                    // A part of a package is not left for the update manager.
                    File.Delete(Path.Combine(DownloadFolder, Path.GetFileName(update.FileName)));
                    update.Progress = 0;
                    MessengerInfoMessage.SendExceptionMessage(this, Properties.Resources.MessageUpdatesAppliedError, ex);
                }
            }
        }

        /// <summary>
        /// Marks the downloaded packages to be installed by the update manager at exit and keeps
        /// them in the installed updates.
        /// </summary>
        private void _applyButton_Click(object sender, RoutedEventArgs e)
        {
            List<ResourceUpdate> downloaded = _updates.Items.Cast<ResourceUpdate>().Where(u => u.Progress == 100).ToList();
            if (downloaded.Count == 0)
            {
                MessageBox.Show(Properties.Resources.MessageUpdatesAppliedError, Properties.Resources.LabelUpdateWindowTitleText);
                return;
            }

            foreach (ResourceUpdate update in downloaded)
            {
                update.UpdatedDate = DateTime.Now;
                if (!_configuration.InstalledUpdates.Contains(update))
                {
                    _configuration.InstalledUpdates.Add(update);
                }
            }
            HasRunUpdate = true;
            MessageBox.Show(Properties.Resources.MessageUpdatesAppliedSuccessfully, Properties.Resources.LabelUpdateWindowTitleText);
        }

        #endregion Event Handlers
    }
}
