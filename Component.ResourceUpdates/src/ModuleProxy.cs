/*
 * Connects a resource-update panel to the host: it reports module info, offers one toggle button,
 * creates the panel on first use, saves and loads its configuration as XML, and starts an external
 * update manager when the module closes. The host is expected to call Initialized first; it sets
 * the configuration path, empties the download folder and reads the saved configuration. The first
 * button click creates the panel, hands it that configuration and raises DockPanelShowHide. Later
 * clicks only show or hide it. Closing saves the panel's configuration and, if the panel ran an
 * update and left zip files behind, starts the update manager on that folder.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Bible.Common;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Component.ResourceUpdates.DockPanels;
using Component.ResourceUpdates.Properties;
using Image = System.Windows.Controls.Image;
using System.Diagnostics;
using Component.ResourceUpdates.Data;
using System.Windows;

namespace Component.ResourceUpdates
{
    public class ModuleProxy : BaseDockPanelProxy, IPluginModule, IPluginInfo
    {

        #region Members
        /// <summary>
        /// Folder name under the application root, used for downloaded zip files; Initialized
        /// deletes it and Closing scans it.
        /// </summary>
        internal const String DOWNLOAD_FOLDER = "Upgrades";
        internal const String UPDATE_FILE = "Update.xml";
        /// <summary>
        /// File name under the application root where the module configuration is serialized; its
        /// full path is built in Initialized.
        /// </summary>
        internal const String LOCAL_CONFIG_FILE = "Component.ResourceUpdates.xml";
        private const String UPDATEMANAGER_NAME = "Bible.UpdateManager.exe";
       
        #region PanelNames

        private const String RES_UPDATE_PANEL_NAME = "resUpdatePanelName";

        #endregion PanelNames

        /// <summary>
        /// Stays null until the first button click, so Closing and SaveUpdateModuleConfiguration
        /// skip panel work when the user never opened it.
        /// </summary>
        private ResourceUpdatesControlWPF _resourceUpdatesPanel;
        /// <summary>
        /// Built lazily by PanelShowingButtons and never cleared, so the host always sees the same
        /// single button instance.
        /// </summary>
        private Collection<CommandToolItem> _panelsShowingButtons;
        #endregion Members

        #region Properties
        #region ModuleInfo

        public String ModuleName
        {
            get { return Properties.Resources.ModuleName; }
        }

        public String ModuleVersion
        {
            // Taken from this assembly's version at run time, so it matches whatever build is
            // loaded.
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        public String Author
        {
            get { return Properties.Resources.ModuleAuthor; }
        }

        public String Description
        {
            get { return Properties.Resources.ModuleDescription; }
        }

        public BitmapImage ModuleImage
        {
            get { return CommonFunctions.GetImage(Properties.Resources.ResourceUpdates16); }
        }

        public BitmapImage ModuleImageBig
        {
            get { return CommonFunctions.GetImage(Properties.Resources.ResourceUpdates32); }
        }

        public int LoadSequence
        {
            get { return 2500; }
        }
        #endregion ModuleInfo

        /// <summary>
        /// Dynamic buttons that show/hide dock panels published by this module.
        /// </summary>
        public override Collection<CommandToolItem> PanelShowingButtons
        {
            get
            {
                // The button is created only on first access; later reads return the cached
                // collection.
                if (_panelsShowingButtons == null)
                {
                    //Create the collection
                    _panelsShowingButtons = new Collection<CommandToolItem>();

                    //Add button that shows/hides resource updates panel
                    var btnShowHideResourceUpdatesPanel = new CommandToolItem
                    {
                        DynamicButtonDescription = new ToolButtonDefinition
                        {
                            Width = 60,
                            ImagePosition = ButtonImagePosition.Top,
                            PartVisibility = ButtonPartVisibility.ImageAndText,
                            IsToggleable = true,
                            Header = Properties.Resources.ButtonHeader,
                            UniqueName = RES_UPDATE_PANEL_NAME,
                            Image = new Image(),
                            LargeImage = new Image()
                        },
                        ToolTipText = Properties.Resources.ButtonToolTip
                    };
                    // Each image source is set between BeginInit and EndInit, so the image is
                    // initialized with its source already in place.
                    btnShowHideResourceUpdatesPanel.DynamicButtonDescription.Image.BeginInit();
                    btnShowHideResourceUpdatesPanel.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.ResourceUpdates16);
                    btnShowHideResourceUpdatesPanel.DynamicButtonDescription.Image.EndInit();
                    btnShowHideResourceUpdatesPanel.DynamicButtonDescription.LargeImage.BeginInit();
                    btnShowHideResourceUpdatesPanel.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Properties.Resources.ResourceUpdates32);
                    btnShowHideResourceUpdatesPanel.DynamicButtonDescription.LargeImage.EndInit();
                    // Clicking the button routes to ButtonShowHideViewPanel_Click, which creates
                    // the panel or toggles it.
                    btnShowHideResourceUpdatesPanel.DynamicButtonDescription.Click = new System.Windows.RoutedEventHandler(ButtonShowHideViewPanel_Click);
                    _panelsShowingButtons.Add(btnShowHideResourceUpdatesPanel);
                }
                return _panelsShowingButtons;
            }
        }
        #endregion

        #region Persistance

        private String LocalConfigurationLocation { get; set; }

        private UpdatesConfiguration ResourceUpdateConfiguration { get; set; }
        #endregion Persistance

        #region Events



        /// <summary>
        /// Report to host that new panel is ready for displaying.
        /// </summary>
        public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;

        #endregion Events

        #region Methods

        #region IPluginModule

        /// <summary>
        /// Called before module is about to be closed.
        /// </summary>
        public void Closing()
        {
            // Nothing is saved or launched unless the panel was created during this session.
            if (_resourceUpdatesPanel != null)
            {
                //Save configuration
                SaveUpdateModuleConfiguration();
                //If user has updated resources during this session, run update manager to apply updates.
                if (_resourceUpdatesPanel.HasRunUpdate)
                {
                    // Uses the same download folder Initialized cleared at startup, so any zip
                    // found here was downloaded in this session.
                    String downloadFolder = Path.Combine(CommonFunctions.GetApplicationRootFolder(), DOWNLOAD_FOLDER);
                    String[] files = Directory.GetFiles(downloadFolder, "*.zip");
                    if (files.Length > 0)
                    {
                        //Yes, there are files to be updated, so run update manager
                        var updateProcess = new Process();
                        updateProcess.StartInfo.FileName = Path.Combine(CommonFunctions.GetApplicationRootFolder(), UPDATEMANAGER_NAME);
                        // The folder path is wrapped in quotes so a root path with spaces still
                        // reaches the update manager as one argument.
                        updateProcess.StartInfo.Arguments = String.Format("\"{0}\"", downloadFolder);
                        updateProcess.StartInfo.WorkingDirectory = CommonFunctions.GetApplicationRootFolder();
                        // The process is started and not waited on, so closing continues while the
                        // update manager runs on its own.
                        updateProcess.Start();
                    }
                }
            }
        }

        public void Initialize(PluginInitData initData)
        {
        }

        /// <summary>
        /// Loaded into memory.
        /// </summary>
        public void Initialized()
        {
            //Store configuration
            LocalConfigurationLocation = Path.Combine(CommonFunctions.GetApplicationRootFolder(), LOCAL_CONFIG_FILE);

            //Clean update manager folder and delete all there
            try
            {
                String downloadFolder = Path.Combine(CommonFunctions.GetApplicationRootFolder(), DOWNLOAD_FOLDER);
                // Recursive delete removes leftover zips from an earlier session; any error is
                // swallowed, so startup goes on even if the folder is locked.
                if (Directory.Exists(downloadFolder))
                {
                    Directory.Delete(downloadFolder, true);
                }
            }
            catch { }

            //Load configuration
            ReadUpdateModuleConfiguration();
        }

        #endregion IPluginModule

        #region Dock Panels


        #region Methods

        /// <summary>
        /// Get called when the host is ready to show all panels the module has, and load data to it.
        /// </summary>
        public override void RequestShowPanels()
        {
        }

        /// <summary>
        /// Show or hide the resource updates panel
        /// </summary>
        /// <param name="makeVisible">if set to <c>true</c> makes the panel visible.</param>
        private void CreateOrShowHideView(bool makeVisible)
        {
            //First check if panel is created

            if (_resourceUpdatesPanel == null)
            {
                _resourceUpdatesPanel = new ResourceUpdatesControlWPF();

                //Let panel set it's sizes
                _resourceUpdatesPanel.Height = double.NaN;
                // NaN for height and width makes WPF size the panel by its content and container
                // instead of fixed numbers.
                _resourceUpdatesPanel.Width = double.NaN;

                // The loaded configuration is passed to the new panel only once, at creation time.
                if (ResourceUpdateConfiguration != null)
                {
                    _resourceUpdatesPanel.SetPanelConfiguration(ResourceUpdateConfiguration);
                }

            }

            // Raised on every call, both on first creation and on later toggles, with the
            // requested visibility.
            DispatchDockPanelEvent(makeVisible);
        }

        /// <summary>
        /// Inform Bible.Core about panels "show" action
        /// </summary>
        private void DispatchDockPanelEvent(bool makeVisible)
        {
            // With no subscriber the call does nothing, even if the panel was just created.
            if (DockPanelShowHide != null)
            {
                // A fresh tab image is built for every event; Stretch None keeps the 16-pixel icon
                // at its own size.
                var image = new Image();
                image.BeginInit();
                image.Source = CommonFunctions.GetImage(Properties.Resources.ResourceUpdates16);
                image.Stretch = System.Windows.Media.Stretch.None;
                image.EndInit();
                DockPanelShowHide(this, new PanelCreationEventArgs(_resourceUpdatesPanel,
                                                                     makeVisible,
                                                                     Properties.Resources.TabNameResourceUpdates,
                                                                     image,
                                                                     AllowDockType.Center,
                                                                     RES_UPDATE_PANEL_NAME));
            }
        }


        //Here we keep the panel button state in sync with panel visibility
        public override void PanelsVisibilityChange(Control control, String panelName, bool isVisible)
        {
            // The collection holds only one button, so index 0 is the resource-updates toggle;
            // panelName is not checked.
            _panelsShowingButtons[0].IsChecked = isVisible;
        }

        //Here we handle resource updates panel showing
        private void ButtonShowHideViewPanel_Click(object sender, EventArgs e)
        {
            // The first click always creates and shows the panel, whatever the toggle state; later
            // clicks follow the button's checked state.
            if (_resourceUpdatesPanel == null)
            {
                CreateOrShowHideView(true);
            }
            else
            {
                // Finds the button whose control raised the click, then passes its IsChecked value
                // on as the new visibility.
                var btn = _panelsShowingButtons.FirstOrDefault(p => p.ContainsControl(sender));
                CreateOrShowHideView(btn.IsChecked);
            }
        }

        #endregion Methods

        #endregion Dock Panels

        #region Configuration


        public void ReadUpdateModuleConfiguration()
        {
            try
            {
                // Reads from the path set in Initialized, so Initialized must run before this
                // method.
                ResourceUpdateConfiguration = Bible.Common.XML.Serialization.XmlDeserialize<UpdatesConfiguration>(LocalConfigurationLocation);
                if (ResourceUpdateConfiguration != null && ResourceUpdateConfiguration.InstalledUpdates != null)
                {
                    // Installed-update entries older than one month are dropped; for example, one
                    // updated 40 days ago is removed and one updated 20 days ago is kept.
                    var thresholdDate = DateTime.Now.AddMonths(-1);
                    // ToList copies the matches first, so the loop can remove items without
                    // changing the collection it is iterating over.
                    var removedItems = ResourceUpdateConfiguration.InstalledUpdates.Where(u => u.UpdatedDate < thresholdDate).ToList();
                    foreach (var removedItem in removedItems)
                    {
                        ResourceUpdateConfiguration.InstalledUpdates.Remove(removedItem);
                    }
                }
            }
            catch
            {
                // Any failure, such as a missing file or invalid XML, falls back to a new
                // configuration with a default provider location.
                ResourceUpdateConfiguration = new UpdatesConfiguration();
                ResourceUpdateConfiguration.UpdateProviderLocation = "https://updates.example/updates";
            }
            
        }

        public void SaveUpdateModuleConfiguration()
        {
            //check if we have panel object
            if (_resourceUpdatesPanel != null)
            {
                // When the panel exists, its current configuration replaces the one loaded at
                // startup before it is written.
                ResourceUpdateConfiguration = _resourceUpdatesPanel.GetPanelConfiguraiton();
            }

            //Save configuration only if we have one
            if (ResourceUpdateConfiguration != null)
            {
                // Written to the same path ReadUpdateModuleConfiguration reads, so the next
                // session gets these settings back.
                Bible.Common.XML.Serialization.XmlSerialize(ResourceUpdateConfiguration, LocalConfigurationLocation);
            }
        }
        #endregion Configuration
        #endregion Methods
    }
}
