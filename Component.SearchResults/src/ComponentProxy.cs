using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Bible.Module.Common.Plugin;
using Bible.Common.Actions;
using Bible.Common.Data;
using Bible.Module.Common.Plugin.Configuration;
using Bible.Module.Common.Plugin.Commands;
using System.Collections.ObjectModel;
using System.Windows;
using System.IO;
using Component.SearchResults.Data;
using Component.SearchResults.DockPanel;
using Component.SearchResults.Controls;
using Component.SearchResults.Properties;
using Bible.Common;

namespace Component.SearchResults
{
  /// <summary>
  /// The main class of this component.
  /// This component displays found words, phrases and regular expressions
  /// </summary>
  public class ComponentProxy : BaseDockPanelProxy,  IPluginModule, IPluginInfo, ILocalConfiguration
  {

    private const string DOCK_PANEL_NAME = "searchResultPanel";
    private const string CONFIGURATION_FILE = "Component.SearchResults.xml";
    #region Private data
    private Collection<CommandToolItem> _panelsShowingButtons;
    private SearchResultsPanel _searchResultPanel = null;
    #endregion Private data

    #region Constructor(s)
    /// <summary>
    /// public constructor
    /// </summary>
    public ComponentProxy()
    {
      // Listens on the shared static bucket. A change of the panel-count key is passed to the
      // panel, and has no effect while the panel has not been created.
      SettingsBucket.DataBucket.SettingsBucketChanged += new SettingsBucketChangedHandler(SettingsBucketBucket_SettingsBucketChanged);
    }

    #endregion Constructor(s)

    #region Events
    /// <summary>
    /// Raised when the panel should be shown or hidden
    /// </summary>
    public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;
    #endregion Events

    #region IPluginModule Members
    /// <summary>
    /// Part of IPluginModule interface
    /// </summary>
    /// <param name="initData">Data connected to this plugin</param>
    public void Initialize(PluginInitData initData)
    {
      // Results that arrive before the panel is first created are dropped by the handler, not
      // queued.
      MessengerSearchResults.Results += new SearchResultsEventHandler(MessengerSearchResults_Results);
      // A missing or unreadable file gives a default Configuration with one panel, so config is
      // never null here.
      Configuration config = Configuration.ReadConfiguration(Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(), CONFIGURATION_FILE), this);
      // Stored as a boxed int. Readers unbox it with (int), so any other numeric type under this
      // key would throw InvalidCastException.
      SettingsBucket.DataBucket["SearchResultPanelCount"] = config.PanelCount;
    }


    /// <summary>
    /// Part of IPluginModule interface
    /// </summary>
    public void Initialized()
    {
    }


    /// <summary>
    /// Part of IPluginModule interface
    /// </summary>
    public void Closing()
    {
      Configuration config = new Configuration();
      if (SettingsBucket.DataBucket.ContainsKey("SearchResultPanelCount"))
      {
        config.PanelCount = (int)SettingsBucket.DataBucket["SearchResultPanelCount"];
      }
      config.ShowGroups = true;
      // The return value is ignored; WriteConfiguration reports its own failures through
      // MessengerInfoMessage.
      config.WriteConfiguration(Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(), CONFIGURATION_FILE), this);
    }

    #endregion IPluginModule Members
    #region BaseDockPanelProxy members
    /// <summary>
    /// Called when panel should be shown
    /// </summary>
    public override void RequestShowPanels()
    {
      CreateOrShowHideView(true);
    }


    /// <summary>
    /// Called when panel visibility changed
    /// </summary>
    /// <param name="control"></param>
    /// <param name="panelName"></param>
    /// <param name="isVisible"></param>
    public override void PanelsVisibilityChange(Control control, string panelName, bool isVisible)
    {
      // Visibility changes for other panel names are ignored.
      if (DOCK_PANEL_NAME.Equals(panelName))
      {
        // Keeps the toggle button's checked state in step with the panel when it is shown or
        // hidden by other means. This needs PanelShowingButtons to have been read once, because
        // that is where the list is created.
        CommandToolItem item = _panelsShowingButtons.FirstOrDefault(b => b.DynamicButtonDescription.UniqueName.Equals(panelName, StringComparison.Ordinal));
        if (item != null)
        {
          item.IsChecked = isVisible;
        }
      }
    }
    /// <summary>
    /// Creates or shows hides the component panel
    /// </summary>
    /// <param name="makeVisible"></param>
    private void CreateOrShowHideView(bool makeVisible)
    {
      // The panel is created on first show. SetResultPanelCount must run after the assignment,
      // because it does nothing while _searchResultPanel is null.
      if (_searchResultPanel == null)
      {
        _searchResultPanel = new SearchResultsPanel();
        // NaN is WPF's Auto size, so the panel gets no fixed size.
        _searchResultPanel.Height = double.NaN;
        _searchResultPanel.Width = double.NaN;
        SetResultPanelCount();
      }
      // With no subscriber the panel is still created but is never shown.
      if (DockPanelShowHide != null)
      {
        Image img = new Image();
        img.BeginInit();
        img.Source = CommonFunctions.GetImage(Resources.Search_Folder16);
        img.Stretch = System.Windows.Media.Stretch.None;
        img.EndInit();
        DockPanelShowHide(this, new PanelCreationEventArgs(_searchResultPanel, makeVisible, Resources.TabName, img, AllowDockType.Left | AllowDockType.Right | AllowDockType.Bottom, DOCK_PANEL_NAME));
      }
    }

    #endregion BaseDockPanelProxy members
    #region IPluginInfo Members

    /// <summary>
    /// Part of IPluginInfo interface
    /// </summary>
    public string ModuleName
    {
      get 
      {
        return Resources.ComponentName; 
      }
    }


    /// <summary>
    /// Part of IPluginInfo interface
    /// </summary>
    public string ModuleVersion
    {
      get 
      {
        return GetType().Assembly.GetName().Version.ToString();
      }
    }


    /// <summary>
    /// Part of IPluginInfo interface
    /// </summary>
    public string Author
    {
      get 
      {
        return Resources.ModuleAuthor; 
      }
    }


    /// <summary>
    /// Part of IPluginInfo interface
    /// </summary>
    public string Description
    {
      get 
      {
        return Resources.ModuleDescription; 
      }
    }


    /// <summary>
    /// Part of IPluginInfo interface
    /// </summary>
    public BitmapImage ModuleImage
    {
      get 
      { 
        return CommonFunctions.GetImage(Resources.Search_Folder16);
      }
    }


    /// <summary>
    /// Part of IPluginInfo interface
    /// </summary>
    public BitmapImage ModuleImageBig
    {
      get 
      {
        return CommonFunctions.GetImage(Resources.Search_Folder32);
      }
    }

    #endregion IPluginInfo Members
    #region IPluginModule Members

    /// <summary>
    /// Part of IPluginModule interface
    /// Defines which sequence to load before others
    /// </summary>
    public int LoadSequence
    {
      get { return -900000;}
    }

    #endregion IPluginModule Members
    #region Button(s)

    /// <summary>
    /// Defines which buttons are placed om the toolbar
    /// </summary>
    public override Collection<CommandToolItem> PanelShowingButtons
    {
      get
      {
        // Built once. Later reads return the same items, so the IsChecked changes made in
        // PanelsVisibilityChange act on the button created here.
        if (_panelsShowingButtons == null)
        {
          _panelsShowingButtons = new Collection<CommandToolItem>();
          CommandToolItem cti = new CommandToolItem();

          cti.DynamicButtonDescription = new ToolButtonDefinition();
          cti.DynamicButtonDescription.Width = 60;
          cti.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Left;
          cti.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
          cti.DynamicButtonDescription.IsToggleable = true;
          cti.DynamicButtonDescription.Header = Resources.ButtonName;
          cti.ToolTipText = Resources.ButtonNameToolTip;

          // Must equal DOCK_PANEL_NAME, because PanelsVisibilityChange finds this button by an
          // ordinal match on UniqueName.
          cti.DynamicButtonDescription.UniqueName = DOCK_PANEL_NAME;
          cti.DynamicButtonDescription.Image = new Image();
          cti.DynamicButtonDescription.Image.BeginInit();
          cti.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Resources.Search_Folder16);
          cti.DynamicButtonDescription.Image.EndInit();

          cti.DynamicButtonDescription.LargeImage = new Image();
          cti.DynamicButtonDescription.LargeImage.BeginInit();
          cti.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Resources.Search_Folder32);
          cti.DynamicButtonDescription.LargeImage.EndInit();

          cti.DynamicButtonDescription.Click = new RoutedEventHandler(ButtonShowHideViewPanel_Click);
          _panelsShowingButtons.Add(cti);
        }
        return _panelsShowingButtons;
      }
    }

    #endregion Button(s)
    #region IPluginLocalConfiguration members
    /// <summary>
    /// This defines which configuration should be shown with the plugin
    /// </summary>
    public LocalConfigurationDefinition LocalConfiguration
    {
      get
      {
        // A new page and definition are built on every read, and the setter discards any assigned
        // value.
        Collection<IConfigurationPage> configs = new Collection<IConfigurationPage>();
        configs.Add(new SearchPanelConfig());
        
        LocalConfigurationDefinition retVal = new LocalConfigurationDefinition();
        retVal.DialogTitle = Resources.SearchConfigurationDialogHeader;
        retVal.HelpText = Resources.SearchConfigurationHelpText;
        retVal.HelpTitle = Resources.SearchConfigurationHelpWindowHeader;
        retVal.DesiredHeight = 200;
        retVal.DesiredWidth = 285;
        retVal.HelpImage = null;
        retVal.ConfigurationFor = ConfigurationForType.SearchGroup;
        retVal.ConfigurationPages = configs;

        return retVal;
      }

      set
      {
      }
    }

    #endregion IPluginLocalConfiguration members
    #region Eventhandlers

    /// <summary>
    /// Reacts on settings for bucket changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SettingsBucketBucket_SettingsBucketChanged(object sender, SettingsBucketChangedEvantArgs e)
    {
      // Only the panel-count key is acted on; other keys are ignored.
      if (e.Key == "SearchResultPanelCount")
      {
        SetResultPanelCount();
      }
    }


    /// <summary>
    /// Reacts on change of the hide/show button
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ButtonShowHideViewPanel_Click(object sender, EventArgs e)
    {
      // The first click always creates and shows the panel, whatever the toggle state. Later
      // clicks follow IsChecked of the button that contains sender.
      if (_searchResultPanel == null)
      {
        CreateOrShowHideView(true);
      }
      else
      {
        CommandToolItem item = _panelsShowingButtons.FirstOrDefault(p => p.ContainsControl(sender));
        CreateOrShowHideView(item.IsChecked);
      }
    }


    /// <summary>
    /// Reacts on new search results
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MessengerSearchResults_Results(object sender, SearchResultsEventArgs e)
    {
      // Before the panel exists, results are discarded.
      if (_searchResultPanel != null)
      {
        _searchResultPanel.ShowSearchResults(e);
      }
    }
    #endregion Eventhandlers
    /// <summary>
    /// Sets tab panel count related to configuration
    /// </summary>
    private void SetResultPanelCount()
    {
      // A missing key or an unopened panel leaves the tab count unchanged. CreateOrShowHideView
      // calls this again once the panel exists.
      if (SettingsBucket.DataBucket.ContainsKey("SearchResultPanelCount"))
      {
        if (_searchResultPanel != null) // Only update values if user have opened the panel
        {
          _searchResultPanel.PanelCount = (int)SettingsBucket.DataBucket["SearchResultPanelCount"];
        }
      }
    }
  }
}
