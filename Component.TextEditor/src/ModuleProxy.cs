/*
 * Provides a dockable rich-text editor for a host application and lets the user append Bible
 * verses, book passages and other documents to it from context menus. The constructor subscribes
 * to MessengerExtendCommand.Results. Each qualifying context-menu request gets a menu item that
 * carries the request in its Tag. Clicking that item builds the text and appends it to
 * _currentEditor, first asking the host to create an editor through DockPanelShowHide if there is
 * none. _currentEditor is shared state: editor creation, ActiveContentChange, WindowClosing and
 * Closing set it, and the Save, SaveAs, Print and NewDocument commands all act on it.
 */
using Bible.Common;
using Bible.Common.Actions;
using Bible.Controls;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Bible.Module.Common.Plugin.CommonCommands;
using Component.TextEditor.Properties;
using Microsoft.Win32;
using Source.BibleData;
using Source.BookData;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Component.TextEditor
{
    public class ModuleProxy : BaseDockPanelProxy, IPluginModule, ISupportedCommonCommands, IToolCommands
    {
	    /// <summary>
	    /// Passed to the host as the panel name for every editor this module creates.
	    /// </summary>
	    const string EDITOR_PANEL_NAME = "editorContainer";
	    /// <summary>
	    /// Unique name of the toolbar button that opens a new editor.
	    /// </summary>
	    const string EDITOR_BUTTON_NEW_VIEW = "buttonNewView";

        /// <summary>
        /// Built once, on the first read of ToolStrips.
        /// </summary>
        Collection<CommandStrip> _toolStrips;
        /// <summary>
        /// Built once, on the first read of CommonCommands.
        /// </summary>
        Collection<SupportedCommand> _commonCommands;
        /// <summary>
        /// The editor that receives appended text and that the commands act on. It is null until
        /// the first editor is created and becomes null again when the last one closes, which makes
        /// QueryEnableCommmand disable every command.
        /// </summary>
        BibleRichTextBox _currentEditor;
        // Every open editor, so that none is closed with its text unsaved.
        Collection<BibleRichTextBox> _editors = new Collection<BibleRichTextBox>();

        /// <summary>
        /// Both MessengerExtendCommand_Results and menuItem_Click overwrite this, so it always
        /// holds the latest request either one handled.
        /// </summary>
        ExtendCommandEventArgs _documentToBeEdited = null;

        /// <summary>
        /// The host's handler creates and shows the panel; with no handler attached,
        /// CreateOrShowHideView creates no editor at all.
        /// </summary>
        public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;

        public string ModuleName
        {
            get
            {
                return Resources.ModuleName;
            }
        }

        public string ModuleVersion
        {
            get
            {
                // The four-part version of the assembly that contains this class.
                return this.GetType().Assembly.GetName().Version.ToString();
            }
        }

        public string Author
        {
            get
            {
                return Resources.ModuleAuthor;
            }
        }

        public string Description
        {
            get
            {
                return Resources.ModuleDescription;
            }
        }

        public BitmapImage ModuleImage
        {
            get
            {
                return CommonFunctions.GetImage(Resources.Edit16);
            }
        }

        public BitmapImage ModuleImageBig
        {
            get
            {
                return CommonFunctions.GetImage(Resources.Edit32);
            }
        }

        public int LoadSequence
        {
            get
            {
                return 1400;
            }
        }

        /// <summary>
        /// Opens a new visible editor, the same as DocumentNewView_Click does.
        /// </summary>
        private void ButtonShowHideViewPanel_Click(object sender, EventArgs e)
        {
            this.CreateOrShowHideView(true);
        }

        public Collection<CommandStrip> ToolStrips
        {
            get
            {
                if (_toolStrips == null)
                {
                    this.CreateToolStrips();
                }
                return _toolStrips;
            }
        }

        public ModuleProxy()
        {
            // Every context menu announced through this static event reaches
            // MessengerExtendCommand_Results, which decides whether to add an entry to it.
            MessengerExtendCommand.Results += new ExtendCommandEventHandler(MessengerExtendCommand_Results);
        }

        public void Initialize(PluginInitData initData)
        {
        }

        public void Initialized()
        {
        }

        /// <summary>
        /// Each editor in turn becomes current, because SaveDocumentChanges reads _currentEditor
        /// through SaveCallbackFunction; when the loop ends, _currentEditor is left on the last
        /// editor in the list.
        /// </summary>
        public void Closing()
        {
            foreach (BibleRichTextBox editor in _editors)
            {
                _currentEditor = editor;
                this.SaveDocumentChanges();
            }
        }

        /// <summary>
        /// The host closes one of the editors. Text moved to an editor afterwards goes to the last
        /// opened editor still open, or to a new one.
        /// </summary>
        public override void WindowClosing(Control window)
        {
            _currentEditor = (BibleRichTextBox)window;
            // The editor is removed before the save prompt, so LastOrDefault below cannot return
            // the window being closed.
            _editors.Remove(_currentEditor);
            SaveDocumentChanges();
            // LastOrDefault returns null once no editor remains, and the next appended text then
            // creates a fresh editor.
            _currentEditor = _editors.LastOrDefault();
        }

        public override void RequestShowPanels()
        {
        }

        /// <summary>
        /// Each call creates a new editor rather than toggling an existing one; makeVisible is only
        /// forwarded to the host. The new editor becomes current and joins _editors before the host
        /// is asked to show it.
        /// </summary>
        private void CreateOrShowHideView(bool makeVisible)
        {
            if (this.DockPanelShowHide != null)
            {
                // The tab icon keeps its natural pixel size because of Stretch.None.
                Image tabImage = new Image();
                tabImage.BeginInit();
                tabImage.Source = CommonFunctions.GetImage(Resources.Edit16);
                tabImage.Stretch = Stretch.None;
                tabImage.EndInit();

                _currentEditor = new BibleRichTextBox();
                _currentEditor.Name = "_internalTextEditor";
                _editors.Add(_currentEditor);
                DockPanelShowHide(this, new PanelCreationEventArgs(_currentEditor, makeVisible, Resources.TabName, tabImage, AllowDockType.Bottom, EDITOR_PANEL_NAME, true));
            }
        }

        public override void ActiveContentChange(Control control, string panelName, bool isVisible, bool isDocumentView)
        {
            BibleRichTextBox richTextBox = control as BibleRichTextBox;
            if (isVisible && richTextBox != null)
            {
                _currentEditor = richTextBox;
            }
        }

        /// <summary>
        /// One strip on the Home tab, with the button that opens a new editor.
        /// </summary>
        private void CreateToolStrips()
        {
            _toolStrips = new Collection<CommandStrip>();

            CommandToolItem newEditorItem = new CommandToolItem()
            {
                DynamicButtonDescription = new ToolButtonDefinition()
                {
                    Width = 50,
                    ImagePosition = ButtonImagePosition.Top,
                    PartVisibility = ButtonPartVisibility.ImageAndText,
                    Header = Resources.TabName,
                    UniqueName = EDITOR_BUTTON_NEW_VIEW,
                    Image = new Image { Source = CommonFunctions.GetImage(Resources.Edit16) },
                    LargeImage = new Image { Source = CommonFunctions.GetImage(Resources.Edit32) },
                    Click = DocumentNewView_Click
                },
                ToolTipText = Resources.ModuleDescription
            };
            // One strip holding one group with a single item, the new-editor button.
            _toolStrips.Add(new CommandStrip()
            {
                Header = Resources.ModuleName,
                ToolGroupType = ToolGroupType.Home,
                ToolGroups = new Collection<ToolGroup>()
                {
                    new ToolGroup() { Name = Resources.ModuleName, ToolItems = new Collection<CommandToolItem>() { newEditorItem } }
                }
            });
        }

        /// <summary>
        /// Closing and WindowClosing both end up here. When the current editor holds text, the
        /// user is asked whether to save it, and chooses the RTF file to save it to.
        /// </summary>
        private void SaveDocumentChanges()
        {
            // SaveCallbackFunction supplies both the current editor and the default file name,
            // which becomes the dialog's suggested name.
            ExecuteCommandResponse response = SaveCallbackFunction();
            BibleRichTextBox editor = (BibleRichTextBox)response.Content;
            // Text made only of whitespace counts as empty, so no question is asked; for example "
            // \r\n" trims to length 0.
            if (editor.GetText().Trim().Length > 0
                && MessageBox.Show(Resources.SaveChangesQuestion, Resources.ModuleName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SaveFileDialog dialog = new SaveFileDialog { FileName = response.Name, DefaultExt = ".rtf", Filter = "Rich text (*.rtf)|*.rtf" };
                // ShowDialog returns a nullable bool, so Cancel or closing the dialog gives false
                // or null and nothing is written.
                if (dialog.ShowDialog() == true)
                {
                    // The file is written as RTF text, and its path is kept on the editor, where
                    // PrintCallbackFunction later reads it as the document name.
                    File.WriteAllText(dialog.FileName, editor.GetRtf());
                    editor.FileName = dialog.FileName;
                }
            }
        }

        private void MessengerExtendCommand_Results(string senderName, ExtendCommandEventArgs e)
        {
            // A menu entry is offered only for a context menu whose Document is not null and is one
            // of these six types. Any other request is ignored, so the editor adds nothing to that
            // menu.
            if (e.CommandTypeToExtend == CommandToExtendType.ContextMenu && e.Document != null
                && (e.DocumentType == DocumentType.Bible || e.DocumentType == DocumentType.Book
                    || e.DocumentType == DocumentType.DocumentCollection || e.DocumentType == DocumentType.EntityItem
                    || e.DocumentType == DocumentType.TopicItem || e.DocumentType == DocumentType.WAVLink))
            {
                // The request is kept with its menu item, and menuItem_Click takes it back from
                // there, so each item appends the content it was built for.
                _documentToBeEdited = e;

                // AddCommands receives a collection holding this one menu item.
                Collection<object> commands = new Collection<object>();

                MenuItem menuItem = new MenuItem();
                menuItem.Tag = e;
                menuItem.Click += new RoutedEventHandler(menuItem_Click);
                // The header is the MoveToEditText resource, a space, then the document title.
                menuItem.Header = Resources.MoveToEditText + " " + e.DocumentTitle;

                AutoGreyableImage icon = new AutoGreyableImage();
                icon.Source = CommonFunctions.GetImage(Resources.Edit16);
                menuItem.Icon = icon;
                commands.Add(menuItem);

                e.AddCommands(commands);
            }
        }

        void menuItem_Click(object sender, RoutedEventArgs args)
        {
            // The request comes from the clicked item's Tag rather than from the field, since each
            // later context menu overwrites that field.
            MenuItem menuItem = sender as MenuItem;
            _documentToBeEdited = (ExtendCommandEventArgs)menuItem.Tag;

            string itemToBeAdded = "";
            // This reads the context-menu request this menu item was built for.
            switch (_documentToBeEdited.DocumentType)
            {
                // When DocumentSource is not a BibleInfo, this case leaves itemToBeAdded empty and
                // only the line break is appended.
                case DocumentType.Bible:
                    BibleInfo biblesource = _documentToBeEdited.DocumentSource as BibleInfo;
                    if (biblesource != null)
                    {
                        VerseNumber verse = _documentToBeEdited.Document as VerseNumber;
                        // A single verse yields its reference line followed by its text; ranges
                        // and collections instead yield the title followed by numbered verses.
                        if (verse != null)
                        {
                            itemToBeAdded = verse.ToString(false);
                            VerseText text = null;
                            if (biblesource != null)
                            {
                                text = biblesource.ReadBibleText(verse);
                            }
                            else
                            {
                                text = verse.GetVerseText();
                            }

                            // With text, the result is the reference, "\r\n" and the verse text;
                            // without text, the reference stands alone.
                            if (text != null)
                            {
                                itemToBeAdded += "\r\n" + text.Text;
                            }
                        }
                        else
                        {
                            Collection<VerseText> verseTexts = null;
                            // A VerseRange is tried first, then a VerseRangeCollection; any other
                            // Document leaves verseTexts null.
                            VerseRange verseRange = _documentToBeEdited.Document as VerseRange;
                            if (verseRange != null)
                            {
                                if (biblesource != null)
                                {
                                    verseTexts = biblesource.ReadBibleText(verseRange);
                                }
                                else
                                {
                                    verseTexts = verseRange.GetVersesInRange();
                                }
                            }
                            else
                            {
                                VerseRangeCollection verseRangeCollection = _documentToBeEdited.Document as VerseRangeCollection;
                                if (verseRangeCollection != null)
                                {
                                    if (biblesource != null)
                                    {
                                        verseTexts = biblesource.ReadBibleText(verseRangeCollection);
                                    }
                                    else
                                    {
                                        verseTexts = verseRangeCollection.GetVersesInRange();
                                    }
                                }
                            }

                            string verses = "";
                            // Text supplied with the request takes precedence over the verses read
                            // from the source.
                            if (!string.IsNullOrEmpty(_documentToBeEdited.Text))
                            {
                                verses = _documentToBeEdited.Text;
                            }
                            else
                            {
                                if (verseTexts != null && verseTexts.Count > 0)
                                {
                                    foreach (VerseText text in verseTexts)
                                    {
                                        // Each verse becomes one line of the form "number. text";
                                        // for example, verse 3 with text "abc" gives "3. abc\r\n".
                                        verses += string.Format("{0}. {1}\r\n", text.Location.Verse, text.Text);
                                    }
                                }
                            }

                            // When no verses were found and no Text was supplied, only the title
                            // line is written.
                            itemToBeAdded = string.Format("{0}\r\n{1}", _documentToBeEdited.DocumentTitle, verses);
                        }
                    }
                    break;

                case DocumentType.Book:
                    // Besides a BookLocation, a document may supply its location through
                    // IBookLocalizable.ResourceLocation.
                    BookLocation bookLocation = _documentToBeEdited.Document as BookLocation;
                    // A document that is neither a BookLocation nor an IBookLocalizable leaves
                    // bookLocation null, and nothing but a line break is appended.
                    if (bookLocation == null)
                    {
                        IBookLocalizable bookLocalizable = _documentToBeEdited.Document as IBookLocalizable;
                        if (bookLocalizable != null)
                        {
                            bookLocation = bookLocalizable.ResourceLocation;
                        }
                    }

                    if (bookLocation != null)
                    {
                        string text = "";
                        // As in the Bible case, the request's own Text wins over text read from
                        // the book.
                        if (!string.IsNullOrEmpty(_documentToBeEdited.Text))
                        {
                            text = _documentToBeEdited.Text;
                        }
                        else
                        {
                            // A null ParagraphNumber means the whole chapter. Otherwise only the
                            // text item whose SequenceNo equals it is used; for example, 4 selects
                            // the item with SequenceNo 4. If none matches, text stays empty and
                            // only the location line is written.
                            if (bookLocation.ParagraphNumber != null)
                            {
                                ChapterText readChapter = (from t in bookLocation.GetBookChapter().TextItems where t.SequenceNo == bookLocation.ParagraphNumber select t).FirstOrDefault();
                                if (readChapter != null)
                                {
                                    text = readChapter.Text;
                                }
                            }
                            else
                            {
                                // Every paragraph of the chapter is concatenated, each followed by
                                // a line break.
                                foreach (ChapterText readChapter in bookLocation.GetBookChapter().TextItems)
                                {
                                    text = text + readChapter.Text + "\r\n";
                                }
                            }
                        }
                        // The readable location heads the text on its own line.
                        itemToBeAdded = string.Format("{0}\r\n{1}", bookLocation.GetReadableLocation(false), text);
                    }
                    break;

                case DocumentType.DocumentCollection:
                    // Only a string Document is used; any other Document type appends nothing but
                    // the line break.
                    if (_documentToBeEdited.Document is string)
                    {
                        itemToBeAdded = string.Format("{0}\r\n{1}", _documentToBeEdited.DocumentTitle, (string)_documentToBeEdited.Document);
                    }
                    break;

                // EntityItem, TopicItem and WAVLink requests land here, and only their Text is
                // used.
                default:
                    if (!string.IsNullOrEmpty(_documentToBeEdited.Text))
                    {
                        itemToBeAdded = _documentToBeEdited.Text;
                    }
                    break;
            }

            // When text arrives with no editor open, one is created first. CreateOrShowHideView
            // sets _currentEditor only when the host handles DockPanelShowHide.
            if (_currentEditor == null)
            {
                this.CreateOrShowHideView(true);
            }
            // The trailing line break separates successive appends; an empty item appends just
            // "\r\n".
            itemToBeAdded += "\r\n";
            _currentEditor.AppendText(itemToBeAdded);
        }

        private void DocumentNewView_Click(object sender, EventArgs e)
        {
            this.CreateOrShowHideView(true);
        }

        #region Document Commands

        /// <summary>
        /// All four commands share QueryEnableCommmand. Save and SaveAs use the same callback, so
        /// both return the identical response.
        /// </summary>
        public Collection<SupportedCommand> CommonCommands
        {
            get
            {
                if (_commonCommands == null)
                {
                    _commonCommands = new Collection<SupportedCommand>();

                    SupportedCommand saveCommand = new SupportedCommand();
                    saveCommand.SupportedCommandType = CommandType.Save;
                    saveCommand.QueryEnableCommmand = new SupportedCommand.EnableCommandDelegate(this.QueryEnableCommmand);
                    saveCommand.ExecuteCommand = new SupportedCommand.ExecuteCommandDelegate(this.SaveCallbackFunction);
                    _commonCommands.Add(saveCommand);

                    SupportedCommand saveAsCommand = new SupportedCommand();
                    saveAsCommand.SupportedCommandType = CommandType.SaveAs;
                    saveAsCommand.QueryEnableCommmand = new SupportedCommand.EnableCommandDelegate(this.QueryEnableCommmand);
                    saveAsCommand.ExecuteCommand = new SupportedCommand.ExecuteCommandDelegate(this.SaveCallbackFunction);
                    _commonCommands.Add(saveAsCommand);

                    SupportedCommand printCommand = new SupportedCommand();
                    printCommand.SupportedCommandType = CommandType.Print;
                    printCommand.QueryEnableCommmand = new SupportedCommand.EnableCommandDelegate(this.QueryEnableCommmand);
                    printCommand.ExecuteCommand = new SupportedCommand.ExecuteCommandDelegate(this.PrintCallbackFunction);
                    _commonCommands.Add(printCommand);

                    SupportedCommand createDocumentCommand = new SupportedCommand();
                    createDocumentCommand.SupportedCommandType = CommandType.NewDocument;
                    createDocumentCommand.QueryEnableCommmand = new SupportedCommand.EnableCommandDelegate(this.QueryEnableCommmand);
                    createDocumentCommand.ExecuteCommand = new SupportedCommand.ExecuteCommandDelegate(this.CreateDocumentCallbackFunction);
                    _commonCommands.Add(createDocumentCommand);
                }

                return _commonCommands;
            }
        }

        private ExecuteCommandResponse SaveCallbackFunction()
        {
            // Writes nothing itself: it hands the current editor over as RTF-control content, with
            // DefaultFileName plus ".rtf" as the suggested name.
            return new ExecuteCommandResponse(true, _currentEditor, ContentType.RtfControl, Resources.DefaultFileName + ".rtf");
        }

        private ExecuteCommandResponse PrintCallbackFunction()
        {
            // Reports the editor's FileName, which SaveDocumentChanges sets only after a
            // successful save.
            return new ExecuteCommandResponse(true, _currentEditor, ContentType.RtfControl, _currentEditor.FileName);
        }

        private ExecuteCommandResponse CreateDocumentCallbackFunction()
        {
            // Opens a new visible editor; the null response means there is no content to return.
            CreateOrShowHideView(true);
            return null;
        }

        /// <summary>
        /// Without an editor every command is disabled, including NewDocument. Save, SaveAs and
        /// Print also require the editor to be enabled.
        /// </summary>
        private bool QueryEnableCommmand(CommandType type)
        {
            // NewDocument is enabled whenever an editor exists, regardless of whether that editor
            // is enabled.
            if (_currentEditor != null)
            {
                switch (type)
                {
                    case CommandType.Save:
                    case CommandType.SaveAs:
                    case CommandType.Print:
                        return _currentEditor != null && _currentEditor.IsEnabled;

                    case CommandType.NewDocument:
                        return true;

                    default:
                        return false;
                }
            }

            return false;
        }

        #endregion
    }
}
