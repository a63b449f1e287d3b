using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bible.Common.Actions;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Component.Images.Properties;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Permissions;
using CommonFunctions = Bible.Common.CommonFunctions;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace Component.Images
{
    /// <summary>
    /// Plug-in entry point. It creates the images panel on first use, asks the host to dock it
    /// through DockPanelShowHide, and keeps the toolbar toggle in step with the panel's visibility.
    /// </summary>
    public class ModuleProxy : BaseDockPanelProxy, IPluginModule
    {
        /// <summary>
        /// The same string is the button's UniqueName and the panel name given to the host.
        /// PanelsVisibilityChange matches on it, so both uses must stay identical.
        /// </summary>
        private const string IMAGE_MANAGER_PANEL_NAME = "imageManagerPanelName";

        // Image management panel
        private DockPanels.ImagesManagerPanel _imageManagersPanel;

        // ToolBarItem used on the Showing or hiding the panel.
        private Collection<CommandToolItem> _panelsShowingButtons;
        
        #region IPluginModule Implementations

        ///<summary>
        /// Returns the name of the module proxy
        ///</summary>
        public string ModuleName
        {
            get
            {
                return Resources.ModuleName;
            }
        }

        ///<summary>
        /// Returns the module proxy version
        ///</summary>
        public string ModuleVersion
        {
            get
            {
                // Taken from the assembly metadata, so it follows the assembly's version
                // attribute.
                return GetType().Assembly.GetName().Version.ToString();
            }
        }

        ///<summary>
        /// Returns the author of this plugin
        ///</summary>
        public string Author
        {
            get
            {
                return Resources.ModuleAuthor;
            }
        }

        ///<summary>
        /// Returns the description of this plugin
        ///</summary>
        public string Description
        {
            get
            {
                return Resources.ModuleDescription;
            }
        }

        ///<summary>
        /// Returns the icon that represents this plugin
        ///</summary>
        public BitmapImage ModuleImage
        {
            get
            {
                return CommonFunctions.GetImage(Resources.ImagesManager16);
            }
        }

        ///<summary>
        /// Returns a larger icon that represents this plugin
        ///</summary>
        public BitmapImage ModuleImageBig
        {
            get
            {
                return CommonFunctions.GetImage(Resources.ImagesManager32);
            }
        }

        ///<summary>
        /// Event raised by the plugin to notify the core system that it wants to add a tool bar or show a panel based on the sequence of load settings
        ///</summary>
        public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;

        /// <summary>
        /// Specify the load sequence of the module.
        /// Must be unique
        /// This is used to specify the sequence in which modules are loaded. Must be a unique number.
        /// </summary>
        public int LoadSequence
        {
            get
            {
                // Must differ from every other module's value because the host orders loading by
                // it.
                return 1800;
            }
        }

        ///<summary>
        /// Specifies if this plugin requires its menu to be automatically declared
        ///</summary>
        public override Collection<CommandToolItem> PanelShowingButtons
        {
            get
            {
                // Built once, so the click handler and PanelsVisibilityChange always find the same
                // button instance.
                if (_panelsShowingButtons == null)
                {
                    _panelsShowingButtons =
                        new Collection<CommandToolItem>()
                            {
                                new CommandToolItem()
                                    {
                                        DynamicButtonDescription = new ToolButtonDefinition()
                                            {
                                                Width = 50,
                                                ImagePosition = ButtonImagePosition.Left,
                                                PartVisibility = ButtonPartVisibility.ImageAndText,
                                                IsToggleable = true,
                                                Header = Resources.ButtonHeader,
                                                UniqueName = IMAGE_MANAGER_PANEL_NAME,
                                                Image = new Image { Source = CommonFunctions.GetImage(Resources.ImagesManager16) },
                                                LargeImage = new Image { Source = CommonFunctions.GetImage(Resources.ImagesManager32) },
                                                Click = ButtonShowHideViewPanel_Click
                                            },
                                        ToolTipText = Resources.ButtonToolTip
                                    }
                            };
                }

                return _panelsShowingButtons;
            }
        }

        ///<summary>
        /// Give the plugin a chance to save state, or perform cleanups since its app is closing
        ///</summary>
        public void Closing()
        {
            // The panel exists only after it was first shown. If it was never shown, there is
            // nothing to save.
            if (_imageManagersPanel != null)
            {
                _imageManagersPanel.SaveConfiguration();
            }
        }

        ///<summary>
        /// Called by the plugin holder to ask certain kind of information from this plugin
        ///</summary>
        public void Initialize(PluginInitData initData)
        {
        }

        ///<summary>
        /// Initialize the UI and perform main work of the plugin.
        /// Raised Allows this plugin to be initialized
        ///</summary>
        public void Initialized()
        {
        }

        #endregion

        #region IPluginInfo members

        public override void RequestShowPanels()
        {
            // A host request always means show, never hide.
            CreateOrShowHideView(true);
        }

        public override void PanelsVisibilityChange(Control control, string panelName, bool isVisible)
        {
            // The host reports visibility for every panel. Only this module's panel is handled.
            if (IMAGE_MANAGER_PANEL_NAME.Equals(panelName))
            {
                var button = _panelsShowingButtons.FirstOrDefault(b => b.DynamicButtonDescription.UniqueName.Equals(panelName, StringComparison.Ordinal));
                if (button != null)
                {
                    // Keeps the toggle unchecked when the host hides the panel, so the next click
                    // shows it again.
                    button.IsChecked = isVisible;
                }
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// Makes the image manager panel visible or invisible.
        /// </summary>
        /// <param name="makeVisible">
        /// if set to <c>true</c> [make visible].
        /// </param>
        private void CreateOrShowHideView(bool makeVisible)
        {
            // Created once and reused. Every show or hide hands the host this same instance, so
            // the loaded tree survives hiding.
            if (_imageManagersPanel == null)
            {
                // Loads the navigation and the status bar UI .
                _imageManagersPanel = new DockPanels.ImagesManagerPanel()
                {
                    Height = Double.NaN, Width = Double.NaN
                };
            }

            if (DockPanelShowHide != null)
            {
                // A new Image per call, because a WPF element can have only one parent and an
                // earlier tab may still hold the previous one.
                Image tabImage = new Image();
                tabImage.BeginInit();
                tabImage.Source = CommonFunctions.GetImage(Resources.ImagesManager16);
                // Keeps the icon at its native pixel size.
                tabImage.Stretch = Stretch.None;
                tabImage.EndInit();

                DockPanelShowHide(
                    this,
                    new PanelCreationEventArgs(
                        _imageManagersPanel,
                        makeVisible,
                        Resources.TabName,
                        tabImage,
                        AllowDockType.Bottom | AllowDockType.Left | AllowDockType.Right,
                        IMAGE_MANAGER_PANEL_NAME));
            }
    }

        private void ButtonShowHideViewPanel_Click(object sender, EventArgs e)
        {
            // On the first click there is no panel yet, so it is shown whatever the button state.
            if (_imageManagersPanel == null)
            {
                CreateOrShowHideView(true);
            }
            else
            {
                // The checked state of the button that raised the click decides whether the panel
                // is shown or hidden.
                var button = _panelsShowingButtons.FirstOrDefault(p => p.ContainsControl(sender));
                CreateOrShowHideView(button.IsChecked);
            }
        }

        #endregion
    }
}
