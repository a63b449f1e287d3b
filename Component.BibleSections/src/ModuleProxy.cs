/*
 * Plugs the sections list into the host as a dockable panel with one toggle toolbar button, and
 * turns a double-clicked section into a request to open that Bible location. The host asks for
 * panels through RequestShowPanels and reads PanelShowingButtons. The start-up request and the
 * toolbar click both go through CreateOrShowHideView, which creates the SectionList once and
 * raises DockPanelShowHide with the wanted visibility. PanelsVisibilityChange keeps the button's
 * checked state in step with the panel. Verse requests from the list are forwarded to
 * MessengerOpenDocument with a title built from Bible, section and location.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bible.Common;
using Bible.Common.Actions;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Component.BibleSections.DockPanels;
using Component.BibleSections.Events;
using Component.BibleSections.Properties;
using Source.BibleData;


namespace Component.BibleSections
  {
  public class ModuleProxy : BaseDockPanelProxy, IPluginModule
    {
    #region private member variables

    /// <summary>
    /// Names both the dock panel and the toolbar button's UniqueName, which PanelsVisibilityChange
    /// matches to find the button.
    /// </summary>
    private const string BIBLESECTIONS_PANEL_NAME = "bibleSectionsPanelName";

    /// <summary>
    /// Created on first show and kept; later shows and hides reuse the same instance and its
    /// ShowBibleVerse subscription.
    /// </summary>
    private SectionList _sectionListPanel;
    /// <summary>
    /// Built lazily by the PanelShowingButtons getter; PanelsVisibilityChange and the click handler
    /// read this field directly, so they rely on the getter having been read first.
    /// </summary>
    private Collection<CommandToolItem> _panelsShowingButtons;
    #endregion

    public ModuleProxy() { }

    #region IPluginModule methods

    public string ModuleName
      {
      get { return Resources.ModuleName; }
      }

    public string ModuleVersion
      {
      // The version of the assembly holding this class, as four dot-separated numbers.
      get { return GetType().Assembly.GetName().Version.ToString(); }
      }

    public string Author
      {
      get { return Resources.ModuleAuthor;}
      }

    public string Description
      {
      get { return Resources.ModuleDescription; }
      }

    public BitmapImage ModuleImage
      {
      get { return CommonFunctions.GetImage(Resources.Sections16); }
      }

    public BitmapImage ModuleImageBig
      {
      get { return CommonFunctions.GetImage(Resources.Sections32);}
      }

    #endregion

    #region IPluginProxy methods

    /// <summary>
    /// Closing and cleanup module related resources.
    /// </summary>
    public void Closing()
      {

      }

    /// <summary>
    /// Initialize method for IBaseModule.
    /// As a part of Coordinator/Module initialization process each module is initialized with another one (PluginInitData initData).
    /// Initialization is partially synchronised by several methods, called after each initialization step.
    /// </summary>
    /// <param name="initData">
    /// Initialization data includes Coordinator instance as IModulesServiceHost,
    /// Main window in WPF representation,
    /// Central ununloadeble folder for all custom settings, intended for all modules.
    /// Collection of module proxies, MenuItem command.
    /// </param>
    public void Initialize(PluginInitData initData)
      {

      }

    /// <summary>
    /// Called when all members of IPluginModule are initialalized,
    /// and provides an opportunity for whole program comunication between modules.
    /// </summary>
    public void Initialized()
      {
      }

    #endregion

    #region IPluginModule methods

    public int LoadSequence
      {
      get { return 1300; }
      }

    public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;

    /// <summary>
    /// Create panels at the start of the program, before any visualisation process.
    /// </summary>
		public override void RequestShowPanels()
			{
			CreateOrShowHideView(true);
			}

		public override void PanelsVisibilityChange(Control control, string panelName, bool isVisible)
			{
			// Events for other modules' panels are ignored.
			if (BIBLESECTIONS_PANEL_NAME.Equals(panelName))
				{
				// Ordinal match on the unique name; with no match the button is left unchanged.
				var toolButton = _panelsShowingButtons.FirstOrDefault(b => b.DynamicButtonDescription.UniqueName.Equals(panelName, StringComparison.Ordinal));
				if (toolButton != null) toolButton.IsChecked = isVisible;
				}
			}

		// There is only one toolbar button for showing and hidding sections panel
    public override Collection<CommandToolItem> PanelShowingButtons
      {
      get
        {
				if (_panelsShowingButtons == null)
					{
					_panelsShowingButtons = new Collection<CommandToolItem>();

					var showHidePart = new CommandToolItem();

					showHidePart.DynamicButtonDescription = new ToolButtonDefinition();

					showHidePart.DynamicButtonDescription.Width = 50;
					showHidePart.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Bottom;
					showHidePart.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
					// Toggleable, so IsChecked tracks the wanted panel state; the click handler
					// passes it on as the visibility.
					showHidePart.DynamicButtonDescription.IsToggleable = true;
					showHidePart.DynamicButtonDescription.Header = Resources.ButtonHeader;
					showHidePart.ToolTipText = Resources.ButtonToolTip;
					showHidePart.DynamicButtonDescription.UniqueName = BIBLESECTIONS_PANEL_NAME;

					showHidePart.DynamicButtonDescription.Image = new Image();
					// BeginInit and EndInit wrap the Source assignment on each image.
					showHidePart.DynamicButtonDescription.Image.BeginInit();
					showHidePart.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Resources.Sections16);
					showHidePart.DynamicButtonDescription.Image.EndInit();

					showHidePart.DynamicButtonDescription.LargeImage = new Image();
					showHidePart.DynamicButtonDescription.LargeImage.BeginInit();
					showHidePart.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Resources.Sections32);
					showHidePart.DynamicButtonDescription.LargeImage.EndInit();

					showHidePart.DynamicButtonDescription.Click = ButtonShowHideViewPanel_Click;

					_panelsShowingButtons.Add(showHidePart);
					}

				return _panelsShowingButtons;
				}
      }

    #endregion

    #region button click event handling

    /// <summary>
    /// Returns the VerseNumber text when the document is one, otherwise the placeholder "???".
    /// </summary>
    private string PrepareBibleTitle(OpenDocumentEventArgs oa)
      {
      var vn = oa.Document as VerseNumber;
      if (vn != null)
        {
        return vn.ToString();
        }

      return "???";
      }
    private void CreateOrShowHideView(bool makeVisible)
      {
      if (_sectionListPanel == null)
        {
        _sectionListPanel = new SectionList();
        _sectionListPanel.ShowBibleVerse += _sectionListPanel_ShowBibleVerse;
        // NaN width and height mean Auto in WPF, so the panel takes its size from the dock host.
        _sectionListPanel.Height = double.NaN;
        _sectionListPanel.Width = double.NaN;
        }

      // Without a subscriber the panel is still created but nothing is shown; a new icon is built
      // on every call.
      if (DockPanelShowHide != null)
        {
        var image = new Image();
        image.BeginInit();
        image.Source = CommonFunctions.GetImage(Resources.Sections16);
        image.Stretch = Stretch.None;
        image.EndInit();
        // Passes the panel, wanted visibility, tab name, icon, left docking and the unique panel
        // name.
        DockPanelShowHide(this, new PanelCreationEventArgs(_sectionListPanel, makeVisible, Resources.TabName, image, AllowDockType.Left, BIBLESECTIONS_PANEL_NAME));
        }
      }

  #endregion

    #region event handlers

    private void ButtonShowHideViewPanel_Click(object sender, EventArgs e)
			{
			// The first click creates and shows the panel whatever the button state.
			if (_sectionListPanel == null)
				{
				CreateOrShowHideView(true);
				}
			else
				{
				// Finds the button whose control raised the click and shows or hides the panel by
				// its checked state.
				var toolButton = _panelsShowingButtons.FirstOrDefault(p => p.ContainsControl(sender));
				CreateOrShowHideView(toolButton.IsChecked);
				}
			}

    void _sectionListPanel_ShowBibleVerse(object sender, ShowBibleVerseEventArgs e)
      {
      // Does nothing when no receiver is registered for opening documents.
      if (MessengerOpenDocument.MessageReceiverExist)
        {
        // Example: Bible title "A" and section title "B" give "A, B, " followed by
        // Location.ToString(false).
        string documentTitle = string.Format("{0}, {1}, {2}", e.CurrentBible.Title, e.VerseText.TextTitle, e.VerseText.Location.ToString(false));
        MessengerInfoMessage.SendMessage(this, string.Format(Resources.OpenText, documentTitle), MessageType.Info);

        // Prepare selected text
        VerseRangeCollection modeData = null;
        // SectionList passes null here, so its double-clicks open without a selected range.
        if (e.SelectedText != null)
          {
          modeData = new VerseRangeCollection();
          modeData.Add(e.SelectedText);
          }

        // Opens the section's Location as a Bible document, with this module's name and icon as
        // its source.
        MessengerOpenDocument.Open(this, new OpenBibleDocumentEventArgs(e.VerseText.Location, ModuleName, DocumentType.Bible, documentTitle, ModuleImage, null, modeData));
        }
      }

    #endregion
    }
  }
