using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bible.Common;
using Bible.Common.Actions;
using Bible.Common.Data;
using Bible.Common.Resource;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Configuration;
using Component.BibleManager.Data;
using Component.BibleManager.DockPanel;
using Component.BibleManager.Events;
using Component.BibleManager.Forms;
using Component.BibleManager.Properties;
using Source.BibleData;


namespace Component.BibleManager
  {
  /// <summary>
  /// Plugin proxy of the Bible manager. It keeps the chosen translations in its configuration and
  /// publishes them as "SelectedBibles", shows the books explorer of the leading translation, and
  /// offers the choice of translations as a configuration page.
  /// </summary>
  public class ModuleProxy : BaseDockPanelProxy, IPluginModule, IConfigurableComponent
    {
    #region private member variables

    private const string CONFIGURATION_FILE = "Component.BibleManager.xml";

    private const string BIBLEBOOKSEXPLORER_PANEL_NAME = "bibleBooksExplorerPanelName";

    private Configuration _configuration;
    private BibleBooksExplorer _explorer;
    #endregion

    public ModuleProxy() { }

    #region IPluginModule methods

    public string ModuleName
      {
      get { return Resources.ModuleName; }
      }

    public string ModuleVersion
      {
      get { return GetType().Assembly.GetName().Version.ToString(); }
      }

    public string Author
      {
      get { return Resources.ModuleAuthor; }
      }

    public string Description
      {
      get { return Resources.ModuleDescription; }
      }

    public BitmapImage ModuleImage
      {
      get { return CommonFunctions.GetImage(Resources.Book16); }
      }

    public BitmapImage ModuleImageBig
      {
      get { return CommonFunctions.GetImage(Resources.Book32); }
      }

    /// <summary>
    /// First, as every other Bible part reads the translations published here.
    /// </summary>
    public int LoadSequence
      {
      get { return 0; }
      }

    /// <summary>
    /// Reads the configuration; the chosen translations are published again whenever Bibles are
    /// installed, changed or removed.
    /// </summary>
    public void Initialize(PluginInitData initData)
      {
      _configuration = Configuration.ReadConfiguration(Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(), CONFIGURATION_FILE), this);
      SettingsBucket.DataBucket.SettingsBucketChanged += DataBucket_SettingsBucketChanged;
      BibleInfo.AvailableResourcesChanged += BibleInfo_AvailableResourcesChanged;
      }

    /// <summary>
    /// Publishes the chosen translations once the host has made the tool controls, which the
    /// Bible view updates when they are published.
    /// </summary>
    public void Initialized()
      {
      _configuration.PublishSelectedBibles();
      }

    public void Closing()
      {
      _configuration.WriteConfiguration(Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(), CONFIGURATION_FILE), this);
      }

    #endregion

    #region IConfigurableComponent methods

    public Collection<IConfigurationPage> ConfigurationPages
      {
      get { return new Collection<IConfigurationPage> { new TranslationSelection(_configuration) }; }
      }

    #endregion

    #region BaseDockPanelProxy methods

    public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;

    /// <summary>
    /// Shows the books explorer at the start of the program.
    /// </summary>
    public override void RequestShowPanels()
      {
      if (_explorer == null)
        {
        _explorer = new BibleBooksExplorer();
        _explorer.ShowBibleItem += _explorer_ShowBibleItem;
        _explorer.SetExplorerConfiguration(_configuration.ExplorerConfiguration, BibleInfo.GetLeadingTranslation());
        }

      if (DockPanelShowHide != null)
        {
        var image = new Image();
        image.BeginInit();
        image.Source = ModuleImage;
        image.Stretch = Stretch.None;
        image.EndInit();
        DockPanelShowHide(this, new PanelCreationEventArgs(_explorer, true, Resources.TabName, image, AllowDockType.Left, BIBLEBOOKSEXPLORER_PANEL_NAME));
        }
      }

    /// <summary>
    /// The chapter of the active Bible document is selected in the explorer.
    /// </summary>
    public override void ActiveDocumentChange(object document, bool isActive)
      {
      VerseNumber verse = document as VerseNumber;
      if (_explorer != null && verse != null)
        {
        _explorer.SelectNode(verse);
        }
      }

    #endregion

    #region event handlers

    void DataBucket_SettingsBucketChanged(object sender, SettingsBucketChangedEvantArgs e)
      {
      if (e.Key == "SelectedBibles" && _explorer != null)
        {
        _explorer.CurrentBible = BibleInfo.GetLeadingTranslation();
        }
      }

    void BibleInfo_AvailableResourcesChanged(ResourcesChangedEventArgs e)
      {
      _configuration.PublishSelectedBibles();
      }

    /// <summary>
    /// Opens the chosen chapter in the Bible view.
    /// </summary>
    void _explorer_ShowBibleItem(object sender, ShowBibleBooksEventArgs e)
      {
      if (MessengerOpenDocument.MessageReceiverExist)
        {
        string documentTitle = string.Format("{0}, {1}", _explorer.CurrentBible.Title, e.VerseCode.ToString(false));
        MessengerOpenDocument.Open(this, new OpenBibleDocumentEventArgs(e.VerseCode, ModuleName, DocumentType.Bible, documentTitle, ModuleImage, null, null));
        }
      }

    #endregion
    }
  }
