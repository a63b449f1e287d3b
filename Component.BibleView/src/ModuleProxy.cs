using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Bible.Common;
using Bible.Common.Actions;
using Bible.Common.Data;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.CommonCommands;
using Bible.Module.Common.Plugin.Commands;
using Bible.Module.Common.Plugin.Configuration;
using Component.BibleView.Configuration;
using Component.BibleView.Controls;
using Component.BibleView.ViewPlugin;
using Source.BibleData;
using Component.BibleView.Objects;

namespace Component.BibleView
{
    /// <summary>
    /// Bible View Plugin Module Proxy
    /// </summary>
    public class ModuleProxy : BaseDockPanelProxy, IPluginModule, IPluginInfo, IToolCommands, ISubPluginInfo, ISupportedCommonCommands
    {
        #region private

        private const string CONFIGURATION_FILE = "Component.BibleView.xml";
        private const string VIEW_MANAGER_PANEL_NAME = "bibleViewContainer";
        private const string VIEW_MANAGER_BUTTON_NEW_VIEW = "buttonNewView";
        private const string VIEW_MANAGER_BUTTON_CLONE_VIEW = "buttonCloneView";

        private CommandToolItem _bibleViewCloneCommandDef;
        private CommandToolItem _lineWrapCommandDef;
        private CommandToolItem _prevChapterCommandDef;
        private CommandToolItem _nextChapterCommandDef;
        private ViewDocument _viewDocument;
        private Collection<ViewDocument> _viewDocuments = new Collection<ViewDocument>();
        private Collection<CommandStrip> _toolStrips;
        private Collection<IConfigurationPage> _configurationPages;
        private Collection<IPluginInfo> _viewPlugins;
        private Type _currentViewType;

        #endregion

        #region Public fileds
        /// <summary>
        /// Event handling the dock panel showing and/or creation.
        /// </summary>
        public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;
        #endregion

        #region IPluginModule Members
        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>The name of the module.</value>
        public string ModuleName
        {
            get
            {
                return Properties.Resources.ModuleName;
            }
        }

        /// <summary>
        /// Gets the module version.
        /// </summary>
        /// <value>The module version.</value>
        public string ModuleVersion { get { return this.GetType().Assembly.GetName().Version.ToString(); } }

        /// <summary>
        /// Gets the author.
        /// </summary>
        /// <value>The name of the author.</value>
        public string Author
        {
            get
            {
                return Properties.Resources.ModuleAuthor;
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return Properties.Resources.ModuleDescription;
            }
        }

        /// <summary>
        /// Gets the module image. The returned image is expected to be 16 pt.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ModuleImage
        {
            get
            {
                return CommonFunctions.GetImage(Properties.Resources.BookView16);
            }
        }

        /// <summary>
        /// Gets the module image. The returned image is expected to be 32 pt.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ModuleImageBig
        {
            get
            {
                return CommonFunctions.GetImage(Properties.Resources.BookView32);
            }
        }

        /// <summary>
        /// Gets the load sequence, which determines, when the module is loaded relative to other modules.
        /// If the value is the same for two modules, the order is not determined.
        /// Values lower than 0 are reserved for the system.
        /// </summary>
        public int LoadSequence
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the sub plugins of the module.
        /// </summary>
        public Collection<IPluginInfo> SubAddins
        {
            get
            {
                Collection<IPluginInfo> retVal = new Collection<IPluginInfo>();
                // A new collection is returned, so callers cannot add to or remove from the
                // internal plugin list.
                foreach(IPluginInfo viewPlugin in _viewPlugins)
                {
                    retVal.Add(viewPlugin);                    
                }
                return retVal;
            }
        }
     
        /// <summary>
        /// Gets the tool strips the module can display (including tool items)
        /// </summary>
        public Collection<CommandStrip> ToolStrips
        {
            get { return _toolStrips; }
        }
        
        /// <summary>
        /// Gets the current document.
        /// </summary>
        /// <value>The current document.</value>
        public override object CurrentDocument
        {
            get
            {
                // This returns the current location of the active ViewDocument, which changes when
                // another document's container is activated.
                return _viewDocument.CurrentVerseLocation;
            }
        }
        #endregion 

        #region Configuration

        /// <summary>
        /// Gets the configuration pages for this instance.
        /// </summary>
        public Collection<IConfigurationPage> ConfigurationPages
        {
            get
            {
                // A new control and a new event subscription are created on every read of this
                // property. Each page created this way updates the shared display configuration
                // when it changes.
                _configurationPages = new Collection<IConfigurationPage>();
                Controls.BibleViewConfig configurationControl = new Controls.BibleViewConfig(BibleViewConfiguration.BibleViewDefenition);
                configurationControl.DisplayConfigurationChanged += configurationControl_DisplayConfigurationChanged;
                _configurationPages.Add(configurationControl);
                return _configurationPages;
            }
        }
 
        /// <summary>
        /// Gets the Bible view configuration.
        /// </summary>
        /// <value>The Bible view configuration.</value>
        private ViewConfiguration BibleViewConfiguration { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleProxy"/> class.
        /// </summary>
        public ModuleProxy()
        {
            // Configure new instance
            this.ReadConfiguration(Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(), CONFIGURATION_FILE));

            // Find views
            _viewPlugins = PluginLoader.GetOrderedPluginCollections(typeof(BibleViewBase), CommonFunctions.GetApplicationRootFolder());
            // Initial view type is the first one in the list
            if (_viewPlugins.Count > 0)
            { 
                _currentViewType = _viewPlugins[0].GetType(); 
            }

            foreach (IPluginInfo viewPlugin in _viewPlugins)
            {
                if (viewPlugin.GetType().ToString().Equals(BibleViewConfiguration.DefaultViewType))
                {
                    _currentViewType = viewPlugin.GetType();
                    break;
                }
            }

            // The tool strips must exist before the constructor returns, because Initialized and
            // the event handlers use the command fields without null checks. Only
            // DocumentLineWrap_Click checks _lineWrapCommandDef.
            CreateToolStrips();

            // Initialize ViewDocument
            _viewDocument = new ViewDocument();
            _viewDocument.DisplayConfiguration = BibleViewConfiguration.BibleViewDefenition;
            _viewDocuments.Add(_viewDocument);

            // Register handlers
            MessengerOpenDocument.OpenDocument += MessengerOpenDocument_OpenDocument;
            // The chapter targets depend on the leading translation taken from the selected
            // Bibles, so a change to that key refreshes the views and recomputes the targets.
            SettingsBucket.DataBucket.SettingsBucketChanged += DataBucket_SettingsBucketChanged;
        }

        #endregion

        #region Private fields and methods
        private VerseNumber _calculatedNextChapterToNavigate = null;
        private VerseNumber _calculatedPreviousChapterToNavigate = null;

        #endregion

        #region Methods
         
        /// <summary>
        /// Initializes the PlugIn. The second parameter may contain initialization data that the environment has previously stored.
        /// </summary>
        /// <param name="initData"></param>
        public void Initialize(PluginInitData initData)
        { 
        }

        /// <summary>
        /// This method is invoked, when the PlugIn is fully initialized and displayable.
        /// An additional initialization step may be performed, here.
        /// </summary>
        public void Initialized()
        {
            // Restore previously configured Linewrap state
            _lineWrapCommandDef.IsChecked = this.BibleViewConfiguration.LineWrap;
        }

        /// <summary>
        /// This method is called, when the pluginmanager is terminated. The PlugIn library may store
        /// the current state for the next start (e.g. in a config file).
        /// </summary>
        public  void Closing()
        {
            // Store Configuration
            this.WriteConfiguration(Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(), CONFIGURATION_FILE));
        }

        /// <summary>
        /// This method is called, when the a window is going to be closed
        /// </summary>
        /// <param name="window">The window to close. Only events given for a window return true
        /// when calling ModuleUsesPanel.</param>
        public override void WindowClosing(Control window)
        {
            // The cast assumes only ViewContainer panels reach this handler. The container is
            // removed from its own document; a null current container of the current document
            // means no view of it is left open, so every view-dependent command is disabled.
            ((ViewContainer)window).ParentViewDocument.RemoveViewContainer((ViewContainer)window);
            if (_viewDocument.GetCurrent() == null)
            {  // Disable options
                _lineWrapCommandDef.IsEnabled = false;
                _bibleViewCloneCommandDef.IsEnabled = false;
                _prevChapterCommandDef.IsEnabled = false;
                _nextChapterCommandDef.IsEnabled = false;
            }

            // The button matching the closed window's view type is unchecked, with the same
            // HasControls guard used elsewhere to avoid touching buttons that are not yet
            // realised.
            foreach (IPluginInfo viewPlugin in _viewPlugins)
            {
                // Check if the window has been the current view type
                if (viewPlugin.GetType() == ((ViewContainer)window).CurrentView.GetType())
                {
                    // Uncheck button
                    if (((BibleViewBase)viewPlugin).ActivatingButton.HasControls)
                        ((BibleViewBase)viewPlugin).ActivatingButton.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// This method is called, when the user has done some action, which requires that the plugin
        /// should be visible. The real visibility depends on the implementation of the environment.
        /// </summary>
        public override void RequestShowPanels()
        {
            // Without a current container every view command is disabled. With one, only line wrap
            // and clone are enabled here; the chapter buttons depend on the computed targets.
            if (_viewDocument.GetCurrent() == null)
           { // Disable options
                _prevChapterCommandDef.IsEnabled = false;
                _nextChapterCommandDef.IsEnabled = false;
                _lineWrapCommandDef.IsEnabled = false;
                _bibleViewCloneCommandDef.IsEnabled = false;
            }
            else
           { // enable standard options
                _lineWrapCommandDef.IsEnabled = true;
                _bibleViewCloneCommandDef.IsEnabled = true;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Creates or shows hide view.
        /// Create the GUI, if currently not existing.
        /// </summary>
        /// <param name="makeVisible">if set to <c>true</c> [make visible].</param>
        private void CreateOrShowHideView(bool makeVisible)
        {
            // Nothing is created or shown when no host has subscribed to DockPanelShowHide, so a
            // call made before the host wires up the event has no effect.
            if (DockPanelShowHide != null)
            {
                // Build icon image
                System.Windows.Controls.Image panelImage = new System.Windows.Controls.Image();
                panelImage.BeginInit();
                panelImage.Source = CommonFunctions.GetImage(Properties.Resources.View16);
                panelImage.Stretch = System.Windows.Media.Stretch.None;
                panelImage.EndInit();

                // Get user control to use
                UserControl userControl = _viewDocument.GetCurrent();
                // A panel is only built when the current document has no container yet. A
                // container is first created here with the saved line-wrap setting and the current
                // view type. Then exactly one view-type button, the one matching _currentViewType,
                // is left checked.
                if (userControl == null)
                {
                    // Restore previously configured LineWrap state
                    _lineWrapCommandDef.IsChecked = this.BibleViewConfiguration.LineWrap;
                    // Line wrap must be set on the document before CreateViewContainer, so the new
                    // container starts with the saved setting.
                    _viewDocument.LineWrap = _lineWrapCommandDef.IsChecked;

                    userControl = _viewDocument.CreateViewContainer(this._currentViewType);
                    
                    // Toggle/Select correct button
                    foreach (IPluginInfo viewPlugin in _viewPlugins)
                    {
                        if (viewPlugin.GetType() == this._currentViewType)
                        {
                            ((BibleViewBase)viewPlugin).ActivatingButton.IsChecked = true;
                        }
                        else
                            ((BibleViewBase)viewPlugin).ActivatingButton.IsChecked = false;
                    }

                }

                // The panel name is fixed, so every view container is offered to the host under
                // the same panel name.
                PanelCreationEventArgs panelArgs = new PanelCreationEventArgs(userControl, makeVisible, Properties.Resources.TabName,
                    panelImage, AllowDockType.Center, VIEW_MANAGER_PANEL_NAME, true);

                DockPanelShowHide(this, panelArgs);
             }
        }

        /// <summary>
        /// This method is called, when the current content (of a panel) has changed.
        /// </summary>
        /// <param name="control">Changed control</param>
        /// <param name="isVisible">Is the content visible. This should also be true, when the user switched
        /// to the panel, which has not been visible.</param>
        /// <param name="isDocumentView">true, if the content is a user control.</param>
        /// <param name="panelName">The name of the panel containing the content</param>
        public override void ActiveContentChange(Control control, string panelName, bool isVisible, bool isDocumentView)
        {
            ViewContainer viewContainerControl = control as ViewContainer;
            if (isVisible)
            {
                foreach (IPluginInfo viewPlugin in _viewPlugins)
                {
                    // ActivatingButton.IsChecked is only touched when the button has controls,
                    // which this code links to an exception. Before the tool strip is realised,
                    // the buttons have no controls yet.
                    if (((BibleViewBase)viewPlugin).ActivatingButton.HasControls) // Otherwise an exception is thrown
                    {
                        // set this button unchecked
                        ((BibleViewBase)viewPlugin).ActivatingButton.IsChecked = false;
                        if (viewPlugin.GetType() == ((ViewContainer)control).CurrentView.GetType())
                        {
                            // Make the button checked, do this after update to get toggle to work
                            ((BibleViewBase)viewPlugin).ActivatingButton.IsChecked = isVisible;
                            if (viewContainerControl != null && isVisible)
                            {
                                _currentViewType = viewPlugin.GetType();
                            }
                        }
                    }
                }
            }
            // Switch active Document if needed
            if (viewContainerControl != null && isVisible)
            {
                // The activated container becomes its document's current one, so a view switch
                // acts on the visible tab.
                viewContainerControl.ParentViewDocument.SetActiveViewContainer(viewContainerControl);
                // Each view container belongs to one ViewDocument, and several documents can
                // exist, since New View creates a fresh one. When the user activates a container
                // from another document, that document becomes current. Its line-wrap state, view
                // type and chapter targets are then reloaded, so the toolbar reflects the newly
                // focused document.
                if (!object.ReferenceEquals(_viewDocument, viewContainerControl.ParentViewDocument))
                {  // switch necessary
                    _viewDocument = viewContainerControl.ParentViewDocument;
                    // _currentViewType was updated from the activated container in the button loop
                    // above. Re-applying it here keeps the container and the checked view button
                    // in agreement.
                    _viewDocument.SwitchViewForCurrentContainer(_currentViewType);
                    _lineWrapCommandDef.IsChecked = _viewDocument.LineWrap;
                    CalculateNextAndPreviousLocationsForCurrentDocument();
                    _bibleViewCloneCommandDef.IsEnabled = true;
                }
            }
        }

        #endregion

        #region Toolstrip building
        /// <summary>
        /// Creates the tool strips.
        /// </summary>
        private void CreateToolStrips()
        {
            _toolStrips = new Collection<CommandStrip>();

            CommandStrip newToolStrip = new CommandStrip()
                                        {
                                            Header = Properties.Resources.BibleViewToolsName,
                                            Image32 = new System.Windows.Controls.Image
                                                   {
                                                       Source = ModuleImageBig.Clone()
                                                   },
                                            Name = "tbStrpBibleViewTools1"
                                        };
            _toolStrips.Add(newToolStrip);
            newToolStrip.ToolGroupType = ToolGroupType.Custom;

            //  Document and View buttons
            newToolStrip.ToolGroups = new Collection<ToolGroup>();
            ToolGroup newToolGroup = new ToolGroup() { Name = Properties.Resources.NewViewToolGroupName };
            newToolStrip.ToolGroups.Add(newToolGroup);
            newToolGroup.ToolItems = new Collection<CommandToolItem>();

            // New View button
            CommandToolItem commandDef = new CommandToolItem();
            commandDef.DynamicButtonDescription = new ToolButtonDefinition();
            commandDef.DynamicButtonDescription.Width = 50;
            commandDef.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Right;
            commandDef.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
            commandDef.DynamicButtonDescription.IsToggleable = false;
            commandDef.DynamicButtonDescription.Header = Properties.Resources.ButtonHeaderNewBibleView;
            commandDef.ToolTipText = Properties.Resources.ButtonHeaderNewBibleViewToolTip;
            commandDef.DynamicButtonDescription.UniqueName = VIEW_MANAGER_BUTTON_NEW_VIEW;
            commandDef.DynamicButtonDescription.Image = new System.Windows.Controls.Image();
            commandDef.DynamicButtonDescription.Image.BeginInit();
            commandDef.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.View16);
            commandDef.DynamicButtonDescription.Image.EndInit();
            commandDef.DynamicButtonDescription.LargeImage = new System.Windows.Controls.Image();
            commandDef.DynamicButtonDescription.LargeImage.BeginInit();
            commandDef.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Properties.Resources.View32);
            commandDef.DynamicButtonDescription.LargeImage.EndInit();
            commandDef.DynamicButtonDescription.Click += DocumentNewView_Click;
            newToolGroup.ToolItems.Add(commandDef);

            //  Cloning current view button
            _bibleViewCloneCommandDef = new CommandToolItem();
            _bibleViewCloneCommandDef.DynamicButtonDescription = new ToolButtonDefinition();
            _bibleViewCloneCommandDef.DynamicButtonDescription.Width = 50;
            _bibleViewCloneCommandDef.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Right;
            _bibleViewCloneCommandDef.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
            _bibleViewCloneCommandDef.DynamicButtonDescription.IsToggleable = false;
            _bibleViewCloneCommandDef.DynamicButtonDescription.Header = Properties.Resources.ButtonHeaderCloneBibleView;
            _bibleViewCloneCommandDef.ToolTipText = Properties.Resources.ButtonHeaderCloneBibleViewToolTip;
            _bibleViewCloneCommandDef.DynamicButtonDescription.UniqueName = VIEW_MANAGER_BUTTON_CLONE_VIEW;
            _bibleViewCloneCommandDef.DynamicButtonDescription.Image = new System.Windows.Controls.Image();
            _bibleViewCloneCommandDef.DynamicButtonDescription.Image.BeginInit();
            _bibleViewCloneCommandDef.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.View_Clone16);
            _bibleViewCloneCommandDef.DynamicButtonDescription.Image.EndInit();
            _bibleViewCloneCommandDef.DynamicButtonDescription.LargeImage = new System.Windows.Controls.Image();
            _bibleViewCloneCommandDef.DynamicButtonDescription.LargeImage.BeginInit();
            _bibleViewCloneCommandDef.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Properties.Resources.View_Clone32);
            _bibleViewCloneCommandDef.DynamicButtonDescription.LargeImage.EndInit();
            _bibleViewCloneCommandDef.DynamicButtonDescription.Click += this.DocumentCloneCurrentView_Click;
            newToolGroup.ToolItems.Add(_bibleViewCloneCommandDef);

            // View type menu
            ToolGroup viewTypeToolGroup = new ToolGroup() { Name = Properties.Resources.ViewManagementToolGroup };
            newToolStrip.ToolGroups.Add(viewTypeToolGroup);
            viewTypeToolGroup.ToolItems = new Collection<CommandToolItem>();
            
            // View item items
            foreach (BibleViewBase viewPlugin in _viewPlugins)
            {   // Add events
                viewPlugin.ActivatingButton.DynamicButtonDescription.Click += ViewTypechanged_Click;
                // Finally add it to the tool group
                viewTypeToolGroup.ToolItems.Add(viewPlugin.ActivatingButton); //Sub view buttons
            }
 
            #region Configuration sub items
            // Context view configuration
            newToolStrip.LocalConfiguration = new LocalConfigurationDefinition
            {
                DialogTitle = Properties.Resources.BibleViewConfigurationDialogTitle,
                HelpText = Properties.Resources.BibleViewConfigurationHelpText,
                HelpTitle = Properties.Resources.BibleViewConfigurationHelpTitle,
                DesiredHeight = 620,
                DesiredWidth = 620,
                HelpImage = null
            ,
                ConfigurationFor = ConfigurationForType.CurrentCommandGroup
            ,
                ConfigurationPages = this.ConfigurationPages
            };
            #endregion

            #region View tools
            // prev and Next chapter tools
            CommandStrip toolsStrip = new CommandStrip()
                                    {
                                        Header = Properties.Resources.BibleViewToolsName,
                                        Image32 = new System.Windows.Controls.Image
                                                {
                                                    Source = ModuleImageBig.Clone()
                                                },
                                        Name = "tbStrpBibleViewTools2"
                                    };
            _toolStrips.Add(toolsStrip);

            toolsStrip.ToolGroups = new Collection<ToolGroup>();
            ToolGroup linewrapToolGroup = new ToolGroup() { Name = Properties.Resources.ViewToolsGroupName };
            toolsStrip.ToolGroups.Add(linewrapToolGroup);
            toolsStrip.ToolGroupType = ToolGroupType.Custom;

            linewrapToolGroup.ToolItems = new Collection<CommandToolItem>();

            // Document word wrap button
            _lineWrapCommandDef = new CommandToolItem();
            _lineWrapCommandDef.DynamicButtonDescription = new ToolButtonDefinition();
            _lineWrapCommandDef.DynamicButtonDescription.Width = 50;
            _lineWrapCommandDef.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Right;
            _lineWrapCommandDef.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
            _lineWrapCommandDef.DynamicButtonDescription.IsToggleable = true;
            _lineWrapCommandDef.DynamicButtonDescription.Header = Properties.Resources.ButtonHeaderViewLineWrap;
            _lineWrapCommandDef.ToolTipText = Properties.Resources.ButtonHeadeViewLineWrapToolTip;
            _lineWrapCommandDef.DynamicButtonDescription.UniqueName = "btnViewWordWrap";
            _lineWrapCommandDef.DynamicButtonDescription.Image = new System.Windows.Controls.Image();
            _lineWrapCommandDef.DynamicButtonDescription.Image.BeginInit();
            _lineWrapCommandDef.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.LineWrap16);
            _lineWrapCommandDef.DynamicButtonDescription.Image.EndInit();
            _lineWrapCommandDef.DynamicButtonDescription.LargeImage = new System.Windows.Controls.Image();
            _lineWrapCommandDef.DynamicButtonDescription.LargeImage.BeginInit();
            _lineWrapCommandDef.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Properties.Resources.LineWrap32);
            _lineWrapCommandDef.DynamicButtonDescription.LargeImage.EndInit();
            _lineWrapCommandDef.DynamicButtonDescription.Click += DocumentLineWrap_Click;
            linewrapToolGroup.ToolItems.Add(_lineWrapCommandDef);
 
            // Document previous and next Chapter
            _prevChapterCommandDef = new CommandToolItem();
            _prevChapterCommandDef.DynamicButtonDescription = new ToolButtonDefinition();
            _prevChapterCommandDef.DynamicButtonDescription.Width = 50;
            _prevChapterCommandDef.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Right;
            _prevChapterCommandDef.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
            _prevChapterCommandDef.DynamicButtonDescription.IsToggleable = false;
            _prevChapterCommandDef.DynamicButtonDescription.Header = Properties.Resources.ButtonHeaderViewPreviousChapter;
            _prevChapterCommandDef.ToolTipText = Properties.Resources.ButtonHeaderViewPreviousChapterToolTip;
            _prevChapterCommandDef.DynamicButtonDescription.UniqueName = "btnViewPreviousChapter";
            _prevChapterCommandDef.DynamicButtonDescription.Image = new System.Windows.Controls.Image();
            _prevChapterCommandDef.DynamicButtonDescription.Image.BeginInit();
            _prevChapterCommandDef.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.Previous16);
            _prevChapterCommandDef.DynamicButtonDescription.Image.EndInit();
            _prevChapterCommandDef.DynamicButtonDescription.LargeImage = new System.Windows.Controls.Image();
            _prevChapterCommandDef.DynamicButtonDescription.LargeImage.BeginInit();
            _prevChapterCommandDef.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Properties.Resources.Previous32);
            _prevChapterCommandDef.DynamicButtonDescription.LargeImage.EndInit();
            _prevChapterCommandDef.DynamicButtonDescription.Click += PreviousChapter_Click;
            linewrapToolGroup.ToolItems.Add(_prevChapterCommandDef);

            // Next Chapter
            _nextChapterCommandDef = new CommandToolItem();
            _nextChapterCommandDef.DynamicButtonDescription = new ToolButtonDefinition();
            _nextChapterCommandDef.DynamicButtonDescription.Width = 50;
            _nextChapterCommandDef.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Right;
            _nextChapterCommandDef.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
            _nextChapterCommandDef.DynamicButtonDescription.IsToggleable = false;
            _nextChapterCommandDef.DynamicButtonDescription.Header = Properties.Resources.ButtonHeaderViewNextChapter;
            _nextChapterCommandDef.ToolTipText = Properties.Resources.ButtonHeaderViewNextChapterToolTip;
            _nextChapterCommandDef.DynamicButtonDescription.UniqueName = "btnViewNextChapter";
            _nextChapterCommandDef.DynamicButtonDescription.Image = new System.Windows.Controls.Image();
            _nextChapterCommandDef.DynamicButtonDescription.Image.BeginInit();
            _nextChapterCommandDef.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.Next16);
            _nextChapterCommandDef.DynamicButtonDescription.Image.EndInit();
            _nextChapterCommandDef.DynamicButtonDescription.LargeImage = new System.Windows.Controls.Image();
            _nextChapterCommandDef.DynamicButtonDescription.LargeImage.BeginInit();
            _nextChapterCommandDef.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Properties.Resources.Next32);
            _nextChapterCommandDef.DynamicButtonDescription.LargeImage.EndInit();
            _nextChapterCommandDef.DynamicButtonDescription.Click += NextChapter_Click;
            linewrapToolGroup.ToolItems.Add(_nextChapterCommandDef);
            #endregion 

        }

        /// <summary>
        /// Calculates the next and previous locations for current document.
        /// </summary>
        private void CalculateNextAndPreviousLocationsForCurrentDocument()
        {
            // Both targets are cleared first, so every early exit (no document, no location, no
            // leading translation) leaves the navigation buttons disabled below. The early return
            // on a null translation, or one without the current book, skips the IsEnabled updates
            // at the end, leaving the buttons in whatever state they were in before.
            _calculatedPreviousChapterToNavigate = null;
            _calculatedNextChapterToNavigate = null;

            if (_viewDocument != null)
            {
                if (_viewDocument.CurrentVerseLocation != null)
                {
                    int currentChapter;
                    int currentBookNo;

                    currentChapter = _viewDocument.CurrentVerseLocation.Chapter.Value;
                    currentBookNo = _viewDocument.CurrentVerseLocation.Book.Value;

                    BibleInfo currentTranslation = BibleInfo.GetLeadingTranslation();
                    BibleBook currentBook = currentTranslation == null ? null : currentTranslation.GetBibleBook(currentBookNo);
                    if (currentBook == null) { return; }

                    // calculate next chapter
                    if (currentBook.ChapterCount > currentChapter)
                    {   // Chapter number available in book, just change chapter.
                        _calculatedNextChapterToNavigate = new VerseNumber(_viewDocument.CurrentVerseLocation.Book,
                                                                           currentChapter + 1);
                    }
                    else
                    {   // Find next book in bible and set it to its first chapter or leave undefined if there is none anymore
                        // When the current chapter is the last of its book, scan upward for the
                        // next book number that this translation actually contains. Book numbers
                        // can have gaps, so a missing number is skipped rather than ending the
                        // search; the scan stops at the highest book number present.
                        int maxBookNo = currentTranslation.BibleBooks.Max(b => b.Code.Book).Value;
                        int nextBookNo = currentBookNo;
                        BibleBook nextBook = null;
                        do
                        {
                            nextBookNo++;
                            nextBook = currentTranslation.BibleBooks.FirstOrDefault(b => b.Code.Book == nextBookNo);
                        } while (nextBook == null && nextBookNo < maxBookNo);

                        // If there is a next book then it has to have the first chapter
                        if (nextBook != null)
                        {   // There is a next book available
                            _calculatedNextChapterToNavigate = new VerseNumber(nextBook.Code.Book, 1);
                        }
                    }

                    // calculate prev chapter
                    if (currentChapter > 1)
                    {   // Chapter number available in book, just change chapter.
                        _calculatedPreviousChapterToNavigate = new VerseNumber(_viewDocument.CurrentVerseLocation.Book,
                                                                               currentChapter - 1);
                    }
                    else
                    {   // Find previous book in bible and set it to its last chapter or leave undefined if there is none anymore
                        // Mirror of the forward search: walk book numbers downward until a book
                        // exists in the translation, stopping at book number 1. From book 1 the
                        // loop runs once for book 0, finds nothing, and no previous target is set.
                        int previousBookNo = currentBookNo;
                        BibleBook previousBook = null;
                        do
                        {
                            previousBookNo--;
                            previousBook = currentTranslation.BibleBooks.FirstOrDefault(b => b.Code.Book == previousBookNo);
                        } while (previousBook == null && previousBookNo > 1);

                        if (previousBook != null)
                        {   // There is a previous book available
                            // A step back from chapter 1 lands on the last chapter of the previous
                            // existing book, not on its first chapter. For example, chapter 1 of
                            // book 5, with book 4 missing and book 3 having 24 chapters, gives
                            // book 3, chapter 24.
                            _calculatedPreviousChapterToNavigate = new VerseNumber(previousBook.Code.Book, previousBook.ChapterCount);
                        }
                    }
                }
            }
            // The previous and next buttons are enabled only when a target exists. This method is
            // the single place that turns them on; the other handlers only switch them off.
            _prevChapterCommandDef.IsEnabled = _calculatedPreviousChapterToNavigate != null;
            _nextChapterCommandDef.IsEnabled = _calculatedNextChapterToNavigate != null;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Datas the bucket_ settings bucket changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Bible.Common.Data.SettingsBucketChangedEvantArgs"/> instance containing the event data.</param>
        private void DataBucket_SettingsBucketChanged(object sender, SettingsBucketChangedEvantArgs e)
        {
            if (e.Key == "SelectedBibles")
            {
                if (_viewDocument != null)
                {
                    foreach (ViewDocument viewDocument in _viewDocuments)
                    {
                        viewDocument.RefreshViews();
                    }
                    this.CalculateNextAndPreviousLocationsForCurrentDocument();
                }
            }
        }

        private void configurationControl_DisplayConfigurationChanged(object sender, DisplayConfigurationChangedEventArgs e)
        {
            // The changed display configuration is stored for saving and pushed to every
            // ViewDocument.
            BibleViewConfiguration.BibleViewDefenition = e.Configuraiton;
            foreach (ViewDocument viewDocument in _viewDocuments)
            {
                viewDocument.DisplayConfiguration = BibleViewConfiguration.BibleViewDefenition;
            }
        }

        /// <summary>
        /// One of the view type selecting buttons has been clicked.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event argument.</param>
        private void ViewTypechanged_Click(object sender, EventArgs e)
        {
            // Find out which button was clicked 
            foreach (BibleViewBase viewPlugin in _viewPlugins)
            {
                // Every view-type button except the one that raised the click is unchecked, so at
                // most one stays checked. Only the current container switches to the chosen view.
                if (viewPlugin.ActivatingButton.ContainsControl(sender))
                {
                   viewPlugin.ActivatingButton.IsChecked = true;
                    _currentViewType = viewPlugin.GetType();
                    _viewDocument.SwitchViewForCurrentContainer(_currentViewType);
                }
                else
                {
                    viewPlugin.ActivatingButton.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Handle the openDocument Message
        /// </summary>
        /// <param name="sender">The sender of the messge</param>
        /// <param name="oa">The OpenDocumentEventArgs message data struct.</param>
        public void MessengerOpenDocument_OpenDocument(object sender, OpenDocumentEventArgs oa)
        {
            if (oa.Type == DocumentType.Bible)
            {   // this has to be handled
                try
                {
                    // A Bible location is shown only when at least one Bible is selected in the
                    // settings bucket. A missing key and an empty list each give their own
                    // warning.
                    if (SettingsBucket.DataBucket.ContainsKey("SelectedBibles")) 
                    {
                        Collection<BibleInfo> selectedBibles = CommonFunctions.GetObjectFromSettingsBucket<Collection<BibleInfo>>("SelectedBibles");

                        if (selectedBibles != null && selectedBibles.Count > 0)
                        {
                            // Display a message about the location
                            String verseLocation = ((VerseNumber)oa.Document).ToString(false);
                            MessengerInfoMessage.SendMessage(this,
                            String.Format(Properties.Resources.OpenBibleLocationText, verseLocation),
                            MessageType.Status);

                            // The panel is created or shown before the text is loaded, so a
                            // container exists for ShowBibleText to fill. After loading, the
                            // chapter targets are recomputed from the new location.
                            CreateOrShowHideView(true);
                            if (_viewDocument != null)
                            {
                                _viewDocument.ShowBibleText(selectedBibles, oa);
                                CalculateNextAndPreviousLocationsForCurrentDocument();
                                _lineWrapCommandDef.IsEnabled = true;
                                _bibleViewCloneCommandDef.IsEnabled = true;
                            }
                        }
                        else
                        {
                            MessengerInfoMessage.SendMessage(this, Properties.Resources.NoBiblesSelectedMessageText, MessageType.Warning);
                        }
                    }
                    else
                    {
                        MessengerInfoMessage.SendMessage(this, Properties.Resources.BucketHAsNoSelectedBiblesMessageText, MessageType.Warning);
                    }
                }
                catch (Exception exc)
                {
                    MessengerInfoMessage.SendExceptionMessage(this, exc);
                }
            }
        }

        /// <summary>
        /// Handle the clone view button has been clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DocumentCloneCurrentView_Click(object sender, EventArgs e)
        {
            if (_viewPlugins.Count > 0)
            {
                // Add new view to current document
                _viewDocument.CreateViewContainer(this._currentViewType);
                   CreateOrShowHideView(true);
                _viewDocument.RefreshViews();
            }
         }

        /// <summary>
        /// Handle new view button has been clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DocumentNewView_Click(object sender, EventArgs e)
        {
            if (_viewPlugins.Count > 0)
            {
                // Start one new document
                _viewDocument = new ViewDocument();
                _viewDocument.DisplayConfiguration = BibleViewConfiguration.BibleViewDefenition;
                _viewDocuments.Add(_viewDocument);

                // Create new
                _viewDocument.CreateViewContainer(this._currentViewType);

                _viewDocument.LineWrap = this.BibleViewConfiguration.LineWrap;

                CreateOrShowHideView(true);
                this.CalculateNextAndPreviousLocationsForCurrentDocument();
            }
        }

        /// <summary>
        /// Handles the NextChapter_Click event of the toolbar.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void NextChapter_Click(object sender, EventArgs e)
        {
            BibleInfo translation = BibleInfo.GetLeadingTranslation();
            
            // Both a computed target and a leading translation are required. The open request is
            // sent through the messenger rather than shown directly, so it goes through the same
            // OpenDocument handling as any other request.
            if (_calculatedNextChapterToNavigate != null && translation != null)
            {   // Navigate to next chapter
                
                String verseLocation = translation.Title + ", " + _calculatedNextChapterToNavigate.ToString(false);
                MessengerInfoMessage.SendMessage(this,
                                    String.Format(Properties.Resources.OpenBibleLocationText, verseLocation),
                                    MessageType.Status);

                // The current selection arguments are passed along, so verse and regex
                // highlighting carry over to the neighbouring chapter.
                MessengerOpenDocument.Open(this, new OpenBibleDocumentEventArgs(
                                                                _calculatedNextChapterToNavigate,
                                                                this.ModuleName,
                                                                DocumentType.Bible, // DocumentType allows just one available type
                                                                verseLocation,
                                                                ModuleImage,
                                                                null,
                                                                _viewDocument.LocationDisplayArguments.VersesToSelect,
                                                                _viewDocument.LocationDisplayArguments.RegExTextSelection));
            }
        }

        /// <summary>
        /// Handles the PreviousChapter_Click event of the toolbar.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void PreviousChapter_Click(object sender, EventArgs e)
        {
            BibleInfo translation = BibleInfo.GetLeadingTranslation();
            if (_calculatedPreviousChapterToNavigate != null && translation != null)
            {   // Navigate to previous chapter
                String verseLocation = translation.Title + ", " + _calculatedPreviousChapterToNavigate.ToString(false);
                MessengerInfoMessage.SendMessage(this,
                                    String.Format(Properties.Resources.OpenBibleLocationText, verseLocation),
                                    MessageType.Status);

                MessengerOpenDocument.Open(this, new OpenBibleDocumentEventArgs(
                                                                _calculatedPreviousChapterToNavigate,
                                                                this.ModuleName,
                                                                DocumentType.Bible, // DocumentType allows just one available type
                                                                verseLocation,
                                                                ModuleImage,
                                                                null,
                                                                _viewDocument.LocationDisplayArguments.VersesToSelect,
                                                                _viewDocument.LocationDisplayArguments.RegExTextSelection));
            }
        }

        /// <summary>
        /// Handle the word wrap button has been clicked
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DocumentLineWrap_Click(object sender, EventArgs e)
        {
            if (_viewDocument != null)
            {

                // The toggle is applied to the current document, and the resulting state is
                // written to the configuration, so new views and the next session use it.
                _viewDocument.LineWrap = ! _viewDocument.LineWrap;
                if (_lineWrapCommandDef != null)
                {
                    _lineWrapCommandDef.IsChecked = _viewDocument.LineWrap;
                    // Store new LineWrap setting
                    this.BibleViewConfiguration.LineWrap = _lineWrapCommandDef.IsChecked;
                }

            }
        }
 
        #endregion

        #region Configuration methods
        /// <summary>
        /// Writes the configuration.
        /// </summary>
        private bool WriteConfiguration(string filename)
        {
            // Store configuration
            BibleViewConfiguration.DefaultViewType = _currentViewType.ToString();
            BibleViewConfiguration.LineWrap = _lineWrapCommandDef.IsChecked;

            try
            {
                // StreamWriter overwrites any existing file. Any I/O or serialisation error is
                // reported and turned into a false return value, so closing continues.
                using (TextWriter sw = new StreamWriter(filename))
                {
                    XmlSerializer serializer = new XmlSerializer(this.BibleViewConfiguration.GetType());
                    serializer.Serialize(sw, this.BibleViewConfiguration);
                    sw.Flush();
                }
            }
            catch (Exception exc)
            {
                MessengerInfoMessage.SendExceptionMessage(this, Properties.Resources.FailedToSaveConfigMessageText, exc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the configuration.
        /// </summary>
        private void ReadConfiguration(string filename)
        {
            // Get Configuration
            try
            {
                // FileMode.Open throws when the file does not exist, so a first start also takes
                // the catch branch. That shows a read-failure message and starts from default
                // settings.
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ViewConfiguration));

                    this.BibleViewConfiguration = (ViewConfiguration)serializer.Deserialize(fs);
                }
            }
            catch (Exception exc)
            {
                // A new empty configuration keeps BibleViewConfiguration non-null for the rest of
                // the constructor.
                this.BibleViewConfiguration = new ViewConfiguration();

                MessengerInfoMessage.SendExceptionMessage(this, Properties.Resources.FailedToReadConfigMessageText, exc);
            }
        }

        #endregion

        public Collection<SupportedCommand> CommonCommands
        {
            get 
            {
                // The list is rebuilt on each read from every container of the current document,
                // so commands reflect the views open right now. A command supported by several
                // containers appears once per container.
                _commonCommands = new Collection<SupportedCommand>();
                // Find the common commands to be returned of the current viewcontainer
                foreach (ViewContainer viewContainer in _viewDocument.ViewContainers)
                {
                    ISupportedCommonCommands commonCommandsSupport = viewContainer.CurrentView as ISupportedCommonCommands;
                    if (commonCommandsSupport != null && commonCommandsSupport.CommonCommands != null)
                    {
                        foreach (SupportedCommand command in commonCommandsSupport.CommonCommands)
                        {
                            _commonCommands.Add(command);
                        }
                    }
                }
                return _commonCommands;
            }
        }

        private Collection<SupportedCommand> _commonCommands;
    }
}
