namespace Component.UserComments
{
    using Bible.Module.Common.Plugin;
    using System;
    using System.Linq;
    using System.Collections.ObjectModel;
    using Bible.Module.Common.Plugin.CommonCommands;
    using System.Windows.Controls;
    using Component.UserComments.DockPanels;
    using Bible.Module.Common.Plugin.Commands;
    using System.Windows;
    using Bible.Common.Actions;
    using Bible.Controls.RtfFormat;
    using Source.BibleData;
    using Bible.Common.Data;
    using System.Windows.Media.Imaging;
    using Bible.Common;

    /// <summary>
    /// This is the topmost, startup and exiting class for the plugin module.
    /// </summary>
    public class ModuleProxy : BaseDockPanelProxy, IPluginModule, IPluginInfo, ISupportedCommonCommands

    {
        /// <summary>
        /// This name links the toolbar button, the panel creation request and
        /// PanelsVisibilityChange. A change here must be the same for all three, or the button
        /// stops tracking the panel.
        /// </summary>
        private const string USERCOMMENTS_PANEL_NAME = "userCommentsPanelName";

        private UserCommentsPanel _userCommentsPanel;
        private Collection<CommandToolItem> _panelsShowingButtons;
        private Collection<SupportedCommand> _commonCommands;

        /// <summary>
        /// The event for dock panels.
        /// </summary>
        public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;

        /// <summary>
        /// The name of this module.
        /// </summary>
        public string ModuleName { get { return Properties.Resources.ModuleName; } }

        /// <summary>
        /// The version number for this module.
        /// </summary>
        public string ModuleVersion { get { return this.GetType().Assembly.GetName().Version.ToString(); } }

        /// <summary>
        /// The author's name for this module.
        /// </summary>
        public string Author { get { return Properties.Resources.ModuleAuthor; } }

        /// <summary>
        /// The description of this module.
        /// </summary>
        public string Description { get { return Properties.Resources.ModuleDescription; } }

        /// <summary>
        /// A small image for the module.
        /// </summary>
        public BitmapImage ModuleImage { get { return Bible.Common.CommonFunctions.GetImage(Properties.Resources.UserComment16); } }

        /// <summary>
        /// A big image for the module.
        /// </summary>
        public BitmapImage ModuleImageBig { get { return Bible.Common.CommonFunctions.GetImage(Properties.Resources.UserComment32); } }

        /// <summary>
        /// Gets the tab load sequence relative to the other plugin tabs.
        /// </summary>
        public int LoadSequence {
            // Only the order relative to other plugins' LoadSequence values matters, not the
            // number itself.
            get { return 1700; }
        }

        /// <summary>
        /// Gets a collection of the buttondescriptions for this plugin.
        /// </summary>
        public override Collection<CommandToolItem> PanelShowingButtons {
            get {
                // The collection is built once and then reused. The host sees the same
                // CommandToolItem every time, so IsChecked keeps its value between queries.
                if (_panelsShowingButtons == null) {
                    _panelsShowingButtons = new Collection<CommandToolItem>();

                    CommandToolItem button = new CommandToolItem {
                        DynamicButtonDescription = new ToolButtonDefinition {
                            Width = 50,
                            PartVisibility = ButtonPartVisibility.TextOnly,
                            IsToggleable = true,
                            Header = Properties.Resources.ButtonHeader,
                            UniqueName = USERCOMMENTS_PANEL_NAME,
                            Image = new Image(),
                            LargeImage = new Image()
                        },
                        ToolTipText = Properties.Resources.ButtonToolTip
                    };
                    // Each image source is set between BeginInit and EndInit, so the Image takes
                    // the source as one initialization.
                    button.DynamicButtonDescription.Image.BeginInit();
                    button.DynamicButtonDescription.Image.Source = Bible.Common.CommonFunctions.GetImage(Properties.Resources.UserComment16);
                    button.DynamicButtonDescription.Image.EndInit();
                    button.DynamicButtonDescription.LargeImage.BeginInit();
                    button.DynamicButtonDescription.LargeImage.Source = Bible.Common.CommonFunctions.GetImage(Properties.Resources.UserComment32);
                    button.DynamicButtonDescription.LargeImage.EndInit();
                    // The click handler finds this item again by checking which item contains the
                    // sender.
                    button.DynamicButtonDescription.Click = ButtonShowHideViewPanel_Click;
                    _panelsShowingButtons.Add(button);
                }
                return _panelsShowingButtons;
            }
        }

        /// <summary>
        /// Initializes a new instance of the ModuleProxy class.
        /// </summary>
        public ModuleProxy()
        {
            // Subscribed for the life of the proxy. Requests that arrive before the panel exists
            // are ignored by the handler.
            MessengerOpenDocument.OpenDocument += new OpenDocumentEventHandler(MessengerOpenDocument_OpenDocument);
        }

        /// <summary>
        /// Called when the main program is closing.
        /// </summary>
        public void Closing()
        {
            // The comment still shown is stored, as a change of document would.
            if (null != _userCommentsPanel) {
                _userCommentsPanel.SaveCurrentComment();
            }
        }

        /// <summary>
        /// Initial set of data for this plugin.
        /// </summary>
        /// <param name="initData"></param>
        public void Initialize(PluginInitData initData)
        {
            //This method was called before any child modules have been constructed
            //So you may not use any references from other plugins in this method call. Save the initData for later use.
        }

        /// <summary>
        /// Called after all the modules are initialized.
        /// </summary>
        public void Initialized()
        {
            //This method is called after all plugins have been constructed.
        }
        
        /// <summary>
        /// Causes this plugin to initiate a showing of panels (the calling of the DockPanelShowHide event)
        /// </summary>
        public override void RequestShowPanels()
        {
            // This always asks to show the panel, and creates it on the first call.
            CreateOrShowHideView(true);
        }

        /// <summary>
        /// Called by Main app when document selection is made.
        /// It's up to the plugin modue to set its panels' content appropriately
        /// if the info is appropriate for that panel.
        /// </summary>
        /// <param name="document">Data type of the class holding the document info.</param>
        /// <param name="isActive">Is plugin panel active</param>
        public override void ActiveDocumentChange(object document, bool isActive)
        {
            //If what they selected is not a document don't bother.
            if (null != document && null != _userCommentsPanel) {
                //Need to display user comments for the document from the database.
                VerseNumber verseNumber = document as VerseNumber;

                // Only VerseNumber selections are handled here. Other document types never change
                // the panel through this path.
                if (null != verseNumber) {
                    //We have a verse number so we will show comments for book-chapter-verse and/or Book-chapter levels.
                    if (SettingsBucket.DataBucket.ContainsKey("SelectedBibles")) {
                        var selectedBibles = (Collection<BibleInfo>)SettingsBucket.DataBucket["SelectedBibles"];
                        // This key is read without a ContainsKey check, so the host must store it
                        // whenever SelectedBibles is present.
                        string chapterVerseSeparator = (string)SettingsBucket.DataBucket["ChapterVerseSeparator"];
                        // The display name uses the book names of the first selected Bible. With
                        // no Bible selected, nothing is shown.
                        if (selectedBibles.Count > 0) {
                            _userCommentsPanel.ShowCommentFor(document, DocumentType.Bible, verseNumber.ToString( selectedBibles[0].BibleBooks, false, chapterVerseSeparator), isActive);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Notify this plugin that one of its panels was either made visible (true)
        /// or made not visible (false) by the main application.
        /// </summary>
        /// <param name="control">The control which was made visible. This is from the notify panel shown event.</param>
        /// <param name="panelName">The panel unique name for this panel.</param>
        /// <param name="isVisible">The panel is now visible.</param>
        public override void PanelsVisibilityChange(Control control, string panelName, bool isVisible) {
            // This relies on PanelShowingButtons having been read already, because
            // _panelsShowingButtons is only created there.
            if (USERCOMMENTS_PANEL_NAME.Equals(panelName)) {
                CommandToolItem button = _panelsShowingButtons.FirstOrDefault(b => b.DynamicButtonDescription.UniqueName.Equals(panelName, StringComparison.Ordinal));
                if (null != button) {
                    // Keeps the toggle state in step when the host hides or shows the panel
                    // itself. The next click then passes the right visibility.
                    button.IsChecked = isVisible;
                }
            }
        }

        /// <summary>
        /// Show or hide the UserCommentsPanel in the main
        /// </summary>
        /// <param name="makeVisible"></param>
        private void CreateOrShowHideView(bool makeVisible)
        {
            // One panel instance is created and reused. A NaN height and width leave its size to
            // the host's dock.
            if (null == _userCommentsPanel) {
                //Create the new panel.
                _userCommentsPanel = new UserCommentsPanel {
                    Height = double.NaN,
                    Width = double.NaN
                };
            }

            // Make sure something is watching for the create or remove panel requests
            if (null != DockPanelShowHide) {
                Image image = new Image();
                image.BeginInit();
                image.Source = Bible.Common.CommonFunctions.GetImage(Properties.Resources.UserComment16);
                // Stretch.None keeps the 16-pixel icon at its own size instead of filling the tab
                // header.
                image.Stretch = System.Windows.Media.Stretch.None;
                image.EndInit();
                //Inform the main app of what we want displayed and it will be the one that determines where and how our view is displayed.
                DockPanelShowHide(this, new PanelCreationEventArgs(_userCommentsPanel, makeVisible, Properties.Resources.TabName, image, AllowDockType.Left | AllowDockType.Right | AllowDockType.Top | AllowDockType.Bottom | AllowDockType.Center, USERCOMMENTS_PANEL_NAME));
            }
        }

        /// <summary>
        /// Data from a document request from some other object. (e.g. Bible <=> Commentary link)
        /// </summary>
        /// <param name="sender">The object requesting the document.</param>
        /// <param name="e">The document data we need to display.</param>
        public void MessengerOpenDocument_OpenDocument(object sender, OpenDocumentEventArgs e) {
            // A null request, or one that arrives before the panel is created, is dropped.
            if (null != e && null != _userCommentsPanel) {

                //If documentType is Commentary we were probably called from the detail portion of a Bible - Commentary Link Information request.
                if (DocumentType.Bible == e.Type) {
                    // Verse names here come from verseNumber.ToString(false), not from the selected Bible's
                    // book names as in ActiveDocumentChange.
                    VerseNumber verseNumber = e.Document as VerseNumber;
                    if (null != verseNumber) {
                        _userCommentsPanel.ShowCommentFor(verseNumber, DocumentType.Bible, verseNumber.ToString(false), true);
                    }
                } else {
                    //If we are called from a non-bible source we get the name from the document. We will use this to look up all commmon info in the database.
                    _userCommentsPanel.ShowCommentFor(e.Document, e.Type, e.Name, true);
                }
            }
        }

        /// <summary>
        /// Handle the click from any of the buttons displayed in the main app which affect our plugin.
        /// At this moment it is just our plugin's one and only button click.
        /// </summary>
        /// <param name="sender">The button which called this event.</param>
        /// <param name="e">Button event args</param>
        private void ButtonShowHideViewPanel_Click(object sender, EventArgs e)
        {
            // The first click creates the panel and shows it. Later clicks pass the toggle state
            // as the wanted visibility, so IsChecked must already reflect the click.
            if (null == _userCommentsPanel) {
                CreateOrShowHideView(true);
            } else {
                CommandToolItem button = _panelsShowingButtons.FirstOrDefault(p => p.ContainsControl(sender));
                CreateOrShowHideView(button.IsChecked);
            }
        }

        #region ISupportedCommonCommands interface

        public Collection<SupportedCommand> CommonCommands {
            get {
                // Built once. Save and SaveAs share one callback that always offers the default
                // name with ".rtf". Print uses the editor's FileName.
                if (_commonCommands == null) {
                    _commonCommands = new Collection<SupportedCommand>();
                    SupportedCommand saveCommand = new SupportedCommand {
                        SupportedCommandType = CommandType.Save,
                        QueryEnableCommmand = QueryEnableCommmand,
                        ExecuteCommand = SaveCallbackFunction
                    };
                    _commonCommands.Add(saveCommand);
                    SupportedCommand saveAsCommand = new SupportedCommand {
                        SupportedCommandType = CommandType.SaveAs,
                        QueryEnableCommmand = QueryEnableCommmand,
                        ExecuteCommand = SaveCallbackFunction
                    };
                    _commonCommands.Add(saveAsCommand);
                    SupportedCommand printCommand = new SupportedCommand {
                        SupportedCommandType = CommandType.Print,
                        QueryEnableCommmand = QueryEnableCommmand,
                        ExecuteCommand = PrintCallbackFunction
                    };
                    _commonCommands.Add(printCommand);
                }
                return _commonCommands;
            }
        }

        /// <summary>
        /// This function is called when the user is saving the active document.
        /// </summary>
        /// <returns></returns>
        private ExecuteCommandResponse SaveCallbackFunction()
        {
            //Get the document to save.
            return new ExecuteCommandResponse(true, _userCommentsPanel.CommentWindow, ContentType.RtfControl, Properties.Resources.DefaultFileName + ".rtf");
        }

        /// <summary>
        /// This function is called when the user is printing the active document.
        /// </summary>
        /// <returns></returns>
        private ExecuteCommandResponse PrintCallbackFunction()
        {
            //Get the document to print
            return new ExecuteCommandResponse(true, _userCommentsPanel.CommentWindow, ContentType.RtfControl, _userCommentsPanel.CommentWindow.FileName);
        }

        /// <summary>
        /// Asks if a common command is enabled.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool QueryEnableCommmand(CommandType type)
        {
            // All three commands stay disabled until the panel exists. They are then enabled
            // exactly when the editor is enabled, so they are off for book-level and empty
            // selections.
            if (_userCommentsPanel != null) {
                switch (type) {
                    case CommandType.Save:
                    case CommandType.SaveAs:
                    case CommandType.Print:
                        return _userCommentsPanel.CommentWindow.IsEnabled;
                    default:
                        return false;
                }
            }
            return false;
        }

        #endregion



    }
}
