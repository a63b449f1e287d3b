/*
 * Opens book places sent through the messenger in a document tab and lets the user pick which view
 * plug-in draws them. The constructor reads the saved configuration, loads the BookViewBase
 * plug-ins, picks the saved view type or else the first one found, builds the tool strip and
 * subscribes to open requests. Closing writes the configuration back, including the chosen view
 * type. An open request creates or brings forward the tab through DockPanelShowHide and hands the
 * request to the shared ViewDocument, which holds the containers, line wrap and display
 * configuration. The view buttons, the line wrap button and the configuration page all act on that
 * ViewDocument.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls;
using Bible.Common;
using Bible.Common.Actions;
using Bible.Common.XML;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.CommonCommands;
using Bible.Module.Common.Plugin.Commands;
using Bible.Module.Common.Plugin.Configuration;
using Component.BookView.Configuration;
using Component.BookView.Controls;
using Component.BookView.Objects;
using Component.BookView.ViewPlugin;
using Source.BookData;

namespace Component.BookView
{
    /// <summary>
    /// Book View Plugin Module Proxy: opens book places in a document tab, shown by the view
    /// plug-in chosen on the tool bar.
    /// </summary>
    public class ModuleProxy : BaseDockPanelProxy, IPluginModule, IPluginInfo, IToolCommands, ISubPluginInfo, ISupportedCommonCommands
    {
        #region private

        /// <summary>
        /// The file lives in the user's local settings folder; Closing writes it and the
        /// constructor reads it.
        /// </summary>
        private const string CONFIGURATION_FILE = "Component.BookView.xml";
        /// <summary>
        /// Name handed to the host with every panel request, so the same tab is addressed each
        /// time.
        /// </summary>
        private const string VIEW_MANAGER_PANEL_NAME = "bookViewContainer";

        /// <summary>
        /// Kept as a field so its enabled and checked states can follow the open containers and the
        /// line wrap setting.
        /// </summary>
        private CommandToolItem _lineWrapCommandDef;
        private ViewDocument _viewDocument;
        private Collection<CommandStrip> _toolStrips;
        /// <summary>
        /// The plug-in instances found at construction; every loop in this class casts them to
        /// BookViewBase.
        /// </summary>
        private Collection<IPluginInfo> _viewPlugins;
        /// <summary>
        /// Stays null if no view plug-in was found; WriteConfiguration then keeps the saved type
        /// unchanged.
        /// </summary>
        private Type _currentViewType;

        #endregion

        #region Public fileds
        /// <summary>
        /// Event handling the dock panel showing and/or creation.
        /// </summary>
        public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;
        #endregion

        #region IPluginModule Members

        public string ModuleName
        {
            get { return Properties.Resources.ModuleName; }
        }

        public string ModuleVersion
        {
            get { return this.GetType().Assembly.GetName().Version.ToString(); }
        }

        public string Author
        {
            get { return Properties.Resources.ModuleAuthor; }
        }

        public string Description
        {
            get { return Properties.Resources.ModuleDescription; }
        }

        public System.Windows.Media.Imaging.BitmapImage ModuleImage
        {
            get { return CommonFunctions.GetImage(Properties.Resources.BookView16); }
        }

        public System.Windows.Media.Imaging.BitmapImage ModuleImageBig
        {
            get { return CommonFunctions.GetImage(Properties.Resources.BookView32); }
        }

        public int LoadSequence
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the view plug-ins.
        /// </summary>
        public Collection<IPluginInfo> SubAddins
        {
            // A new collection over a copied list, so a caller that edits it leaves _viewPlugins
            // unchanged.
            get { return new Collection<IPluginInfo>(new System.Collections.Generic.List<IPluginInfo>(_viewPlugins)); }
        }

        public Collection<CommandStrip> ToolStrips
        {
            get { return _toolStrips; }
        }

        /// <summary>
        /// The book place shown; null before any.
        /// </summary>
        public override object CurrentDocument
        {
            // _viewDocument is created in the constructor, so this is never read through a null
            // field.
            get { return _viewDocument.CurrentBookLocation; }
        }

        /// <summary>
        /// The Save, Save as and Print commands of the open view.
        /// </summary>
        public Collection<SupportedCommand> CommonCommands
        {
            get
            {
                // Built anew on each read from the views open now, so it follows view switches and
                // closed tabs.
                Collection<SupportedCommand> commonCommands = new Collection<SupportedCommand>();
                foreach (ViewContainer viewContainer in _viewDocument.ViewContainers)
                {
                    // Views that do not implement the interface, or that report null commands, add
                    // nothing.
                    ISupportedCommonCommands commonCommandsSupport = viewContainer.CurrentView as ISupportedCommonCommands;
                    if (commonCommandsSupport != null && commonCommandsSupport.CommonCommands != null)
                    {
                        foreach (SupportedCommand command in commonCommandsSupport.CommonCommands)
                        {
                            commonCommands.Add(command);
                        }
                    }
                }
                return commonCommands;
            }
        }

        #endregion

        #region Configuration

        /// <summary>
        /// A new configuration page, which hands what it commits to the open views.
        /// </summary>
        public Collection<IConfigurationPage> ConfigurationPages
        {
            get
            {
                // Each read builds a new page and subscribes to it, so every page that commits
                // updates the views.
                BookViewConfig configurationControl = new BookViewConfig(BookViewConfiguration.BookViewDefenition);
                configurationControl.DisplayConfigurationChanged += configurationControl_DisplayConfigurationChanged;
                return new Collection<IConfigurationPage> { configurationControl };
            }
        }

        private ViewConfiguration BookViewConfiguration { get; set; }

        #endregion

        #region Constructors

        public ModuleProxy()
        {
            // Must run first: the view type lookup below and the configuration page read
            // BookViewConfiguration. If reading fails, the defaults set inside ReadConfiguration
            // remain.
            this.ReadConfiguration(Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(), CONFIGURATION_FILE));

            // Find views; the first one is used unless the saved one is found
            _viewPlugins = PluginLoader.GetOrderedPluginCollections(typeof(BookViewBase), CommonFunctions.GetApplicationRootFolder());
            // The first plug-in found is the fallback when no saved type matches, for example on
            // the first start or after the saved plug-in is removed.
            if (_viewPlugins.Count > 0)
            {
                _currentViewType = _viewPlugins[0].GetType();
            }
            foreach (IPluginInfo viewPlugin in _viewPlugins)
            {
                // Compared by the Type's full-name string, the same form WriteConfiguration
                // stores.
                if (viewPlugin.GetType().ToString().Equals(BookViewConfiguration.DefaultViewType))
                {
                    _currentViewType = viewPlugin.GetType();
                    break;
                }
            }

            // Needs _viewPlugins, because each view's ActivatingButton goes onto the strip.
            CreateToolStrips();

            _viewDocument = new ViewDocument();
            _viewDocument.DisplayConfiguration = BookViewConfiguration.BookViewDefenition;

            // From here on, open requests from any module reach this proxy, including requests for
            // other document types, which the handler filters out.
            MessengerOpenDocument.OpenDocument += MessengerOpenDocument_OpenDocument;
        }

        #endregion

        #region Methods

        public void Initialize(PluginInitData initData)
        {
        }

        public void Initialized()
        {
        }

        /// <summary>
        /// Stores the configuration for the next start.
        /// </summary>
        public void Closing()
        {
            // Saved when the host closes, so the display settings and the last chosen view type
            // are restored on the next start.
            this.WriteConfiguration(Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(), CONFIGURATION_FILE));
        }

        /// <summary>
        /// The book tab is closed: its container goes, and with the last one line wrap is off.
        /// </summary>
        public override void WindowClosing(Control window)
        {
            // The host passes the panel this proxy created, which is always a ViewContainer.
            ViewContainer container = (ViewContainer)window;
            _viewDocument.RemoveViewContainer(container);
            // If another container remains, GetCurrent returns it and line wrap stays enabled;
            // after the last one it is disabled.
            _lineWrapCommandDef.IsEnabled = _viewDocument.GetCurrent() != null;

            foreach (BookViewBase viewPlugin in _viewPlugins)
            {
                // Only the button of the closed container's view type is unchecked, and only when
                // the button has controls in the host UI.
                if (viewPlugin.GetType() == container.CurrentView.GetType() && viewPlugin.ActivatingButton.HasControls)
                {
                    viewPlugin.ActivatingButton.IsChecked = false;
                }
            }
        }

        public override void RequestShowPanels()
        {
            // Brings the line wrap button up to date each time the host asks for the panels.
            _lineWrapCommandDef.IsEnabled = _viewDocument.GetCurrent() != null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the book tab with a container of the current view type, or brings it forward.
        /// </summary>
        private void CreateOrShowHideView(bool makeVisible)
        {
            // With no host subscribed, nothing is created and the request is ignored.
            if (DockPanelShowHide != null)
            {
                System.Windows.Controls.Image panelImage = new System.Windows.Controls.Image();
                panelImage.BeginInit();
                panelImage.Source = CommonFunctions.GetImage(Properties.Resources.View16);
                panelImage.Stretch = System.Windows.Media.Stretch.None;
                panelImage.EndInit();

                UserControl userControl = _viewDocument.GetCurrent();
                // A tab is created only when none is current; otherwise the existing one is
                // brought forward and keeps its view type.
                if (userControl == null)
                {
                    userControl = _viewDocument.CreateViewContainer(this._currentViewType);
                    foreach (BookViewBase viewPlugin in _viewPlugins)
                    {
                        // The new container uses _currentViewType, so exactly that view's button
                        // is checked and the rest are cleared.
                        viewPlugin.ActivatingButton.IsChecked = viewPlugin.GetType() == this._currentViewType;
                    }
                }

                // Docked in the center area, under the fixed panel name so the host finds this
                // same tab again.
                PanelCreationEventArgs panelArgs = new PanelCreationEventArgs(userControl, makeVisible, Properties.Resources.TabName,
                    panelImage, AllowDockType.Center, VIEW_MANAGER_PANEL_NAME, true);

                DockPanelShowHide(this, panelArgs);
            }
        }

        /// <summary>
        /// Creates the tool strips: one button per view type, and line wrap.
        /// </summary>
        private void CreateToolStrips()
        {
            _toolStrips = new Collection<CommandStrip>();

            CommandStrip newToolStrip = new CommandStrip()
            {
                Header = Properties.Resources.BookViewToolsName,
                Image32 = new System.Windows.Controls.Image { Source = ModuleImageBig.Clone() },
                Name = "tbStrpBookViewTools"
            };
            _toolStrips.Add(newToolStrip);
            // Custom group type, so the host shows both the view buttons and the line wrap button
            // on this strip.
            newToolStrip.ToolGroupType = ToolGroupType.Custom;
            newToolStrip.ToolGroups = new Collection<ToolGroup>();

            // View type buttons
            ToolGroup viewTypeToolGroup = new ToolGroup() { Name = Properties.Resources.ViewManagementToolGroup };
            newToolStrip.ToolGroups.Add(viewTypeToolGroup);
            viewTypeToolGroup.ToolItems = new Collection<CommandToolItem>();
            foreach (BookViewBase viewPlugin in _viewPlugins)
            {
                // All view buttons share one handler, which finds the clicked plug-in by asking
                // each button whether it contains the sender.
                viewPlugin.ActivatingButton.DynamicButtonDescription.Click += ViewTypechanged_Click;
                viewTypeToolGroup.ToolItems.Add(viewPlugin.ActivatingButton);
            }

            // Line wrap button
            ToolGroup linewrapToolGroup = new ToolGroup() { Name = Properties.Resources.ViewToolsGroupName };
            newToolStrip.ToolGroups.Add(linewrapToolGroup);
            linewrapToolGroup.ToolItems = new Collection<CommandToolItem>();

            _lineWrapCommandDef = new CommandToolItem();
            _lineWrapCommandDef.DynamicButtonDescription = new ToolButtonDefinition();
            _lineWrapCommandDef.DynamicButtonDescription.Width = 50;
            _lineWrapCommandDef.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Right;
            _lineWrapCommandDef.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
            // Toggleable so the button shows whether wrap is on; DocumentLineWrap_Click keeps its
            // checked state in line with ViewDocument.
            _lineWrapCommandDef.DynamicButtonDescription.IsToggleable = true;
            _lineWrapCommandDef.DynamicButtonDescription.Header = Properties.Resources.ButtonHeaderViewLineWrap;
            _lineWrapCommandDef.ToolTipText = Properties.Resources.ButtonHeaderViewLineWrapToolTip;
            _lineWrapCommandDef.DynamicButtonDescription.UniqueName = "btnBookViewWordWrap";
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

            // Display configuration
            newToolStrip.LocalConfiguration = new LocalConfigurationDefinition
            {
                DialogTitle = Properties.Resources.BookViewConfigurationDialogTitle,
                HelpText = Properties.Resources.BookViewConfigurationHelpText,
                HelpTitle = Properties.Resources.BookViewConfigurationHelpTitle,
                DesiredHeight = 620,
                DesiredWidth = 620,
                ConfigurationFor = ConfigurationForType.CurrentCommandGroup,
                ConfigurationPages = this.ConfigurationPages
            };
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The committed configuration is kept for saving and shown in the open views.
        /// </summary>
        private void configurationControl_DisplayConfigurationChanged(object sender, DisplayConfigurationChangedEventArgs e)
        {
            // Stored in the configuration object so that Closing saves it, then passed to the
            // ViewDocument to redraw the open views.
            BookViewConfiguration.BookViewDefenition = e.Configuraiton;
            _viewDocument.DisplayConfiguration = BookViewConfiguration.BookViewDefenition;
        }

        /// <summary>
        /// A view type button was clicked: it stays checked, the others not, and the open tab
        /// switches to that view.
        /// </summary>
        private void ViewTypechanged_Click(object sender, EventArgs e)
        {
            foreach (BookViewBase viewPlugin in _viewPlugins)
            {
                // Plug-ins are walked in full, so the clicked one is checked and every other one
                // is unchecked. If none matches, all end up unchecked and the view type stays the
                // same.
                if (viewPlugin.ActivatingButton.ContainsControl(sender))
                {
                    viewPlugin.ActivatingButton.IsChecked = true;
                    _currentViewType = viewPlugin.GetType();
                    // Only the current container changes view; the chosen type is also used for
                    // new tabs and saved at closing.
                    _viewDocument.SwitchViewForCurrentContainer(_currentViewType);
                }
                else
                {
                    viewPlugin.ActivatingButton.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Opens a book place (a BookLocation sent as DocumentType.Book) in the book tab.
        /// </summary>
        public void MessengerOpenDocument_OpenDocument(object sender, OpenDocumentEventArgs oa)
        {
            // Only book documents carrying a BookLocation are handled; all other open requests are
            // left to other modules.
            if (oa.Type == DocumentType.Book && oa.Document is BookLocation)
            {
                try
                {
                    MessengerInfoMessage.SendMessage(this,
                        String.Format(Properties.Resources.OpenBookLocationText, ((BookLocation)oa.Document).GetReadableLocation(false)),
                        MessageType.Status);

                    // The tab must exist before the text is shown, since ShowBookText works on the
                    // current container.
                    CreateOrShowHideView(true);
                    _viewDocument.ShowBookText(oa);
                    // Enabled here because a container now exists; WindowClosing disables it again
                    // after the last tab closes.
                    _lineWrapCommandDef.IsEnabled = true;
                }
                catch (Exception exc)
                {
                    // Any failure while opening is reported as a message and never reaches the
                    // sender of the request.
                    MessengerInfoMessage.SendExceptionMessage(this, exc);
                }
            }
        }

        /// <summary>
        /// Line wrap on or off in the open views.
        /// </summary>
        private void DocumentLineWrap_Click(object sender, EventArgs e)
        {
            // The ViewDocument holds the line wrap state; the button's checked state is copied
            // from it so the two always agree.
            _viewDocument.LineWrap = !_viewDocument.LineWrap;
            _lineWrapCommandDef.IsChecked = _viewDocument.LineWrap;
        }

        #endregion

        #region Configuration methods

        private void WriteConfiguration(string filename)
        {
            if (_currentViewType != null)
            {
                // Stored as the Type's full-name string, which the constructor matches against the
                // loaded plug-ins.
                BookViewConfiguration.DefaultViewType = _currentViewType.ToString();
            }

            try
            {
                Serialization.XmlSerialize(this.BookViewConfiguration, filename);
            }
            catch (Exception exc)
            {
                // A failed save is reported and does not stop the host from closing.
                MessengerInfoMessage.SendExceptionMessage(this, Properties.Resources.FailedToSaveConfigMessageText, exc);
            }
        }

        /// <summary>
        /// Reads the saved configuration; with none, or one that does not read, the defaults.
        /// </summary>
        private void ReadConfiguration(string filename)
        {
            // Defaults are set first, so a missing file or one that fails to deserialize still
            // leaves a usable configuration.
            this.BookViewConfiguration = new ViewConfiguration();
            if (File.Exists(filename))
            {
                try
                {
                    this.BookViewConfiguration = Serialization.XmlDeserialize<ViewConfiguration>(filename);
                }
                catch (Exception exc)
                {
                    MessengerInfoMessage.SendExceptionMessage(this, Properties.Resources.FailedToReadConfigMessageText, exc);
                }
            }
        }

        #endregion
    }
}
