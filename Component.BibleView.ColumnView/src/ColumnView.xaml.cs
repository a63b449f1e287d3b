/*
 * Shows one chapter per Bible translation side by side, each in its own read-only rich text box in
 * a star-sized grid column, with a draggable splitter between neighbouring columns. ShowBibleText
 * queues the whole rebuild on the dispatcher and remembers its arguments so OnRefreshView can
 * redraw them. Each column is built from a header, any leading titles and notes, and one paragraph
 * per verse whose runs are styled through PrepareRun. Every verse run is tagged with its VerseText
 * and every box with its BibleInfo. ScrollToverse, the double-click handler and the context-menu
 * handler read these tags to map text back to a verse or translation. After the columns exist,
 * matches of the search pattern are highlighted, and each box is scrolled to the requested verse
 * on a later dispatcher pass.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;

using Bible.Common.Actions;
using Bible.Common;
using Bible.Common.Data;
using Bible.Controls.RTFtools;
using Component.BibleView.ViewPlugin;
using Bible.Module.Common;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Bible.Controls;
using Component.BibleView.Objects;
using System.Windows.Media.Imaging;
using Source.BibleData;


namespace Component.BibleView.ColumnView
{
    /// <summary>
    /// Interaction logic for ColumnView.xaml
    /// </summary>
    public partial class ColumnView : BibleViewBase, IPluginInfo
    {
        #region Members ================================================================

        /// <summary>
        /// Page width, in device-independent pixels, given to each document when line wrapping is
        /// off, so long verses run past the visible width and the horizontal scroll bar is used
        /// instead of wrapping.
        /// </summary>
        private const int LINENOWRAPWIDTH = 2000;

        /// <summary>
        /// Unique name given to the toggle button built by ActivatingButton.
        /// </summary>
        private const string COLUMN_BUTTON_NAME = "btnColumnView";

        /// <summary>
        /// Created on the first read of ActivatingButton and returned unchanged on every later
        /// read.
        /// </summary>
        private CommandToolItem _viewPanelShowHide = null;
        /// <summary>
        /// Matches only strings made entirely of digits and colons, and also the empty string. The
        /// double-click handler uses it to tell a clicked verse number from ordinary words.
        /// </summary>
        static Regex _numberChackinRegEx = new Regex(@"^[0-9:]*$");

        /// <summary>
        /// Arguments of the last non-null ShowBibleText call, stored inside the dispatched
        /// callback. It stays null until the first real display, and a later call with null clears
        /// the grid but leaves this field as it was.
        /// </summary>
        private ViewDisplayArguments _viewDisplayArgs = null;

        #endregion Members


        #region Constructors ===========================================================

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ColumnView()
        {
            this.InitializeComponent();
        }

        #endregion Constructors


        #region Component definition properties ========================================================

        public string ModuleName { get { return Properties.Resources.ComponentViewName; } }
        public string ModuleVersion { get { return this.GetType().Assembly.GetName().Version.ToString(); } }
        public BitmapImage ModuleImage { get { return CommonFunctions.GetImage(Properties.Resources.ColumnView16); } }
        public BitmapImage ModuleImageBig { get { return CommonFunctions.GetImage(Properties.Resources.ColumnView32); } }

        public string Author { get { return Properties.Resources.ModuleAuthor; } }
        public string Description { get { return Properties.Resources.ModuleDescription; } }
        
        public int LoadSequence { get { return 20; } }

        /// <summary>
        /// Builds the toolbar button that shows or hides this view on first access and caches it in
        /// _viewPanelShowHide. It is a 50-unit-wide toggle that shows text only, yet still carries
        /// both the 16 and 32 pixel images.
        /// </summary>
        public override CommandToolItem ActivatingButton
        {
            get
            {
                if (_viewPanelShowHide == null)
                {
                    _viewPanelShowHide = new CommandToolItem();

                    _viewPanelShowHide.DynamicButtonDescription = new ToolButtonDefinition();

                    _viewPanelShowHide.DynamicButtonDescription.Width = 50.0;
                    _viewPanelShowHide.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Left;
                    _viewPanelShowHide.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.TextOnly;
                    _viewPanelShowHide.DynamicButtonDescription.IsToggleable = true;

                    _viewPanelShowHide.DynamicButtonDescription.Header = Properties.Resources.ButtonViewName;
                    _viewPanelShowHide.ToolTipText = Properties.Resources.ButtonViewToolTip;
                    _viewPanelShowHide.DynamicButtonDescription.UniqueName = COLUMN_BUTTON_NAME;

                    _viewPanelShowHide.DynamicButtonDescription.Image = new System.Windows.Controls.Image();
                    // BeginInit and EndInit bracket the Source assignment so the image is
                    // initialised once with its source already set.
                    _viewPanelShowHide.DynamicButtonDescription.Image.BeginInit();
                    _viewPanelShowHide.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.ColumnView16);
                    _viewPanelShowHide.DynamicButtonDescription.Image.EndInit();

                    _viewPanelShowHide.DynamicButtonDescription.LargeImage = new System.Windows.Controls.Image();
                    _viewPanelShowHide.DynamicButtonDescription.LargeImage.BeginInit();
                    _viewPanelShowHide.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Properties.Resources.ColumnView32);
                    _viewPanelShowHide.DynamicButtonDescription.LargeImage.EndInit();
                }

                return _viewPanelShowHide;
            }
        }

        #endregion Component definition properties



        #region Base class abstrat methods implementatin ========================================================

        /// <summary>
        /// Redraws using the last stored arguments. Before any successful display these are null,
        /// and ShowBibleText then just empties the grid.
        /// </summary>
        public override void OnRefreshView()
        {
            this.ShowBibleText(this._viewDisplayArgs);
        }

        /// <summary>
        /// Returns at once and does the work on the dispatcher at Normal priority, so callers on
        /// other threads may call it and the grid is only touched on the UI thread. The lambda
        /// captures viewDisplayArgs, not the field, so each queued call draws exactly what it was
        /// given.
        /// </summary>
        public override void ShowBibleText(ViewDisplayArguments viewDisplayArgs)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // A null argument means nothing to show: the columns and all their content are
                    // removed.
                    if (viewDisplayArgs == null)
                    {
                        this._layoutGrid.ColumnDefinitions.Clear();
                        this._layoutGrid.Children.Clear();

                        return;
                    }

                    // Part types that may precede a verse's text and are then drawn as their own
                    // paragraphs by ShowPreliminaryInformationText.
                    TextPartType[] specialTextTypes = new TextPartType[] { TextPartType.MidTextTitle, TextPartType.ExtraInfoText };

                    this._viewDisplayArgs = viewDisplayArgs;
                    // ChaptersInTranslations must hold at least one chapter, because element 0 and
                    // its BibleBook are read below. Each element becomes one column, in collection
                    // order.
                    Collection<Chapter> chaptersInTranslations = viewDisplayArgs.ChaptersInTranslations;

                    VerseNumber fromVerse = chaptersInTranslations[0].Code;

                    string chapterVerseSeparator = (string)SettingsBucket.DataBucket["ChapterVerseSeparator"];

                    BibleBook leadingBook = chaptersInTranslations[0].BibleBook;
                    leadingBook.Bible = chaptersInTranslations[0].BibleBook.Bible;

                    int gridSplitterWidth = 5;

                    // defining the Grid Layout //
                    ////////////////////////////////

                    int totalCols = chaptersInTranslations.Count();

                    // BeginInit and EndInit batch the many child and column changes, so the grid
                    // is not re-measured after each one.
                    this._layoutGrid.BeginInit();

                    // Column definitions are kept when the column count is unchanged, so widths
                    // the user set by dragging the splitters survive a redraw. Children are always
                    // rebuilt.
                    if (totalCols != this._layoutGrid.ColumnDefinitions.Count) this._layoutGrid.ColumnDefinitions.Clear();

                    this._layoutGrid.Children.Clear();

                    Collection<BibleRichTextBox> rtboxesCollection = new Collection<BibleRichTextBox>();

                    // When the definitions were cleared, the check inside the loop adds one column
                    // per pass until the count matches. For example, going from 2 to 3
                    // translations clears both columns, and passes 0, 1 and 2 each add one, giving
                    // 3.
                    for (int i = 0; i < totalCols; i++)
                    {
                        // create the new column element
                        if (totalCols != this._layoutGrid.ColumnDefinitions.Count)
                        {
                            ColumnDefinition newColDef = new ColumnDefinition();
                            newColDef.Width = new GridLength(1, GridUnitType.Star);
                            this._layoutGrid.ColumnDefinitions.Add(newColDef);
                        }

                        // create and add a gridsplitter
                        if (i > 0)
                        {
                            GridSplitter gridSplitter = new GridSplitter()
                            {
                                HorizontalAlignment = HorizontalAlignment.Center,
                                ShowsPreview = false,
                                Width = gridSplitterWidth,
                                VerticalAlignment = VerticalAlignment.Stretch
                            };
                            // These assignments override the initializer's values, so the splitter
                            // ends up left-aligned and stretched vertically.
                            gridSplitter.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            gridSplitter.BorderThickness = new Thickness(0, 0, 0, 0);
                            gridSplitter.BorderBrush = System.Windows.Media.Brushes.White;
                            gridSplitter.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                            this._layoutGrid.Children.Add(gridSplitter);
                            Grid.SetColumn(gridSplitter, i);
                        }

                        BibleRichTextBox rtf = new BibleRichTextBox();

                        rtf.BeginInit();

                        rtf.Name = "richTextBox" + i.ToString();
                        // Handlers are attached to each newly created box. Old boxes leave the
                        // grid when Children is cleared above.
                        rtf.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(richTextBox_ContextMenuOpening);
                        rtf.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        rtf.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(richTextBox_MouseDoubleClick);

                        rtf.IsReadOnly = true;

                        rtf.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                        rtf.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

                        rtf.BorderThickness = new Thickness(1, 1, 1, 1);
                        rtf.BorderBrush = System.Windows.Media.Brushes.Blue;

                        // Removes any default block so the document holds only the blocks added
                        // below.
                        rtf.Document.Blocks.Clear();

                        // margin
                        if (i >= 1)
                            rtf.Margin = new Thickness(gridSplitterWidth, 0, 0, 0);
                        else
                            rtf.Margin = new Thickness(0);

                        this._layoutGrid.Children.Add(rtf);

                        Grid.SetColumn(rtf, i);
                        Grid.SetRow(rtf, 0);
                        Grid.SetRowSpan(rtf, 1);
                        Grid.SetIsSharedSizeScope(rtf, false);
                        FrameworkElement.SetFlowDirection(rtf, FlowDirection.LeftToRight);
                        Grid.SetColumnSpan(rtf, 1);

                        rtf.EndInit();

                        // Added before the null-book check, so a column without a book still takes
                        // part in the scrolling pass at the end.
                        rtboxesCollection.Add(rtf);

                        // Show book title
                        if (chaptersInTranslations[i].BibleBook == null) continue;
                        
                        BibleInfo bibleTranslation = chaptersInTranslations[i].BibleBook.Bible;                        
                        
                        // The context-menu handler reads this tag to get the translation and its
                        // language.
                        rtf.Tag = bibleTranslation; // used as reference when calling insert info context menu. 


                        if (!base.LineWrap) rtf.Document.PageWidth = LINENOWRAPWIDTH;


                        // Header such as "FullName ChapterNumber - Title", drawn in the header
                        // font or in the translation's alternative font when one is set.
                        Paragraph p = new Paragraph(PrepareRun(
                            string.Format("{0} {1} - {2}", chaptersInTranslations[i].BibleBook.FullName, chaptersInTranslations[i].ChapterNumber, chaptersInTranslations[i].BibleBook.Bible.Title),
                            this.DisplayConfiguration.HeaderFont,
                            bibleTranslation.AlternativeFontName));
                       
                        p.Padding = new Thickness(2, 0, 2, 5);
                        p.Margin = new Thickness(0);
                        rtf.Document.Blocks.Add(p);

                        ///////////////////////////////////////////////////////
                        // show the verses in all the books
                        ///////////////////////////////////////////////////////

                        Collection<VerseText> verses = chaptersInTranslations[i].Verses;

                        if (verses != null)
                        {
                            foreach (VerseText v in verses)
                            {
                                // Titles and notes that come before a verse's text are drawn as
                                // separate paragraphs above that verse's own paragraph.
                                this.ShowPreliminaryInformationText(specialTextTypes, v, rtf, bibleTranslation);

                                Paragraph currentParagraph = new Paragraph();

                                currentParagraph.Margin = new Thickness(2, 8, 2, 8);

                                // This first paragraph of a verse is tagged with the verse number.
                                // The continuation paragraphs created below are tagged with the
                                // VerseText instead.
                                currentParagraph.Tag = v.Location.Verse;

                                // The number run carries the VerseText too, so double-clicking the
                                // number can open that verse and ScrollToverse can find the verse
                                // at its very start.
                                Run numberingRun = PrepareRun(v.Location.Verse.ToString() + ". ", this.DisplayConfiguration.NumberingFont, null);
                                numberingRun.Tag = v;
                                currentParagraph.Inlines.Add(numberingRun);

                                // for selection
                                bool isSelected = false;

                                // A verse counts as selected when any non-null range in
                                // VersesToSelect contains its location. Null entries are skipped,
                                // and the first match ends the search.
                                if (viewDisplayArgs.VersesToSelect != null)
                                {
                                    foreach (VerseRange vr in viewDisplayArgs.VersesToSelect)
                                    {
                                        if (vr == null)
                                            continue;

                                        if (vr.IsVerseWithinRange(v.Location))
                                        {
                                            isSelected = true;
                                            break;
                                        }
                                    }
                                }
                                ////////////////////

                                bool startNewParagraph = false;
                                foreach (TextPart vp in v.TextParts)
                                {
                                    // This flag latches to true at the first Text, Quote or
                                    // JesusWords part and stays true for the rest of the
                                    // verse. Titles and extra info that come before it were
                                    // already drawn by ShowPreliminaryInformationText. The switch
                                    // below skips them so they are not drawn twice.
                                    startNewParagraph = (startNewParagraph || vp.TextType == TextPartType.Text || vp.TextType == TextPartType.Quote) || (vp.TextType == TextPartType.JesusWords);

                                    Run r = null;

                                    switch (vp.TextType)
                                    {
                                        // A title inside the verse's text closes the current
                                        // paragraph, inserts the title paragraph, and opens a
                                        // fresh paragraph for the rest of the verse unless the
                                        // title was the verse's last part. A title before the text
                                        // does nothing here, since it was already drawn.
                                        case TextPartType.MidTextTitle:
                                            if (startNewParagraph)
                                            {
                                                rtf.Document.Blocks.Add(currentParagraph);
                                                currentParagraph = null;

                                                Paragraph midTitleParagraph = CreateMidTextTitleParagraph(vp, bibleTranslation.AlternativeFontName);

                                                rtf.Document.Blocks.Add(midTitleParagraph);

                                                if (v.TextParts.Last() != vp)
                                                {
                                                    currentParagraph = new Paragraph();
                                                    currentParagraph.Margin = new Thickness(2, 8, 2, 8);
                                                    currentParagraph.Tag = v;
                                                }
                                            }
                                            break;

                                        // When the verse has no plain text, an extra-info part is
                                        // drawn inline in the verse paragraph.
                                        // ShowPreliminaryInformationText skips it in exactly that
                                        // case, so it is drawn once.
                                        case TextPartType.ExtraInfoText:
                                            if (string.IsNullOrEmpty(v.Text))
                                            {
                                                r = PrepareRun(vp.Text, this.DisplayConfiguration.ExtraInfoFont, bibleTranslation.AlternativeFontName);                                                
                                            }
                                            else
                                            {
                                                // Otherwise, once text has started, the note becomes
                                                // its own paragraph between two halves of the verse.
                                                // The continuation paragraph starts with a space
                                                // indent in place of the verse number.
                                                if (startNewParagraph)
                                                {
                                                    rtf.Document.Blocks.Add(currentParagraph);

                                                    currentParagraph = null;

                                                    Paragraph eParagraph = this.CreateExtraInfoParagraph(vp, bibleTranslation.AlternativeFontName);
                                                    rtf.Document.Blocks.Add(eParagraph);

                                                    if (v.TextParts.Last() != vp)
                                                    {
                                                        currentParagraph = new Paragraph();
                                                        currentParagraph.Tag = v;

                                                        // The indent is as long as the number run ("12. "),
                                                        // so verse 12 gets 4 spaces.
                                                        Run nrun = PrepareRun("".PadLeft(v.Location.Verse.Value.ToString().Length + 2, ' '), this.DisplayConfiguration.NumberingFont, null);
                                                        nrun.Tag = v.Location;
                                                        currentParagraph.Inlines.Add(nrun);
                                                    }
                                                }
                                            }
                                            break;

                                        // Words of Jesus always use their own font, even when the
                                        // verse is selected.
                                        case TextPartType.JesusWords:
                                            r = PrepareRun(vp.Text, this.DisplayConfiguration.JesusWordFont, bibleTranslation.AlternativeFontName);
                                            break;

                                        // Quotes and ordinary text switch to the selected-verse
                                        // font when the verse is within a selected range.
                                        case TextPartType.Quote:
                                            if (isSelected)
                                                r = PrepareRun(vp.Text, this.DisplayConfiguration.SelectedVerseFont, bibleTranslation.AlternativeFontName);
                                            else
                                                r = PrepareRun(vp.Text, this.DisplayConfiguration.QuoteFont, bibleTranslation.AlternativeFontName);
                                            break;

                                        default:
                                            if (isSelected)
                                                r = PrepareRun(vp.Text, this.DisplayConfiguration.SelectedVerseFont, bibleTranslation.AlternativeFontName);
                                            else
                                                r = PrepareRun(vp.Text, this.DisplayConfiguration.TextFont, bibleTranslation.AlternativeFontName);
                                            break;
                                    }

                                    // Every text run is tagged with its VerseText, which the
                                    // scroll, double-click and context-menu code use to find the
                                    // verse behind a position in the document.
                                    if (r != null)
                                    {
                                        r.Tag = v;
                                        currentParagraph.Inlines.Add(r);
                                    }

                                }

                                // The paragraph is null when the verse's last part was a title or
                                // note that already closed it.
                                if (currentParagraph != null)
                                {
                                    rtf.Document.Blocks.Add(currentParagraph);
                                }
                            }

                            // apply strongs highlights
                            rtf.ApplyStrongsNumbersReferenceLinks();

                            // mark with selection background selected words
                            ApplyTextSelection(rtf, viewDisplayArgs.RegExTextSelection, viewDisplayArgs.RegExSelectionCaseSensitive);
                        } // if (verses != null)
                    }

                    // The grid is finished before scrolling, because scrolling needs the boxes
                    // laid out.
                    this._layoutGrid.EndInit();

                    this.InvalidateArrange();

                    // after the grid is built.
                    foreach (BibleRichTextBox rtBox in rtboxesCollection)
                    {
                        if (viewDisplayArgs.VersesToSelect != null && viewDisplayArgs.VersesToSelect.Count > 0)
                        {
                            ScrollToverse(rtBox, viewDisplayArgs.VersesToSelect[0].VerseFrom);
                        }
                        else
                        {
                            if (viewDisplayArgs.VerseNumber.IsVerse())
                                ScrollToverse(rtBox, viewDisplayArgs.VerseNumber);
                        }
                    }
                }
            ));
        }

        /// <summary>
        /// Gives every regex match in the document a background in SelectionColour. Matching is
        /// case-insensitive unless selCaseSensitive is set, and an empty or null pattern does
        /// nothing. The Regex constructor throws ArgumentException for an invalid pattern. The loop
        /// asks the find manager for successive matches until it returns null.
        /// </summary>
        private void ApplyTextSelection(BibleRichTextBox control, string regExString, bool selCaseSensitive)
        {
            if (string.IsNullOrEmpty(regExString))
                return;

            // perform this opearation on a layout update so the colour of the background doesn't get overriden.
            this.UpdateLayout();   // Wait until all UI operations are done

            RegexOptions regOptions = RegexOptions.Compiled;

            if (!selCaseSensitive)
                regOptions |= RegexOptions.IgnoreCase;

            // set text selection if is there
            Regex regEx = new Regex(regExString, regOptions);

            RtfFindAndReplaceManager replaceManager = new RtfFindAndReplaceManager(control.Document);
            TextRange range = replaceManager.FindNext(regEx);

            while (range != null)
            {
                Color selColour = this.DisplayConfiguration.SelectionColour;

                range.ApplyPropertyValue(
                    TextElement.BackgroundProperty, new SolidColorBrush(selColour));

                range = replaceManager.FindNext(regEx);
            }   
        }

        /// <summary>
        /// Walks the verse's leading parts and stops at the first part that is neither a mid-text
        /// title nor extra info. Each leading title becomes a title paragraph. Each leading note
        /// becomes a note paragraph only when the verse has text, which mirrors the main loop's
        /// inline handling of notes in text-less verses.
        /// </summary>
        private void ShowPreliminaryInformationText(TextPartType[] specialTextTypes, VerseText verse, System.Windows.Controls.RichTextBox richTextBox, BibleInfo currentBibleInfo)
        {
            for (int i = 0; i < verse.TextParts.Count; i++)
            {
                if (specialTextTypes.Contains(verse.TextParts[i].TextType))
                {
                    if (verse.TextParts[i].TextType == TextPartType.ExtraInfoText)
                    {
                        if (!string.IsNullOrEmpty(verse.Text))
                        {
                            Paragraph eParagraph = this.CreateExtraInfoParagraph(verse.TextParts[i], currentBibleInfo.AlternativeFontName);
                            richTextBox.Document.Blocks.Add(eParagraph);
                        }
                    }

                    if (verse.TextParts[i].TextType == TextPartType.MidTextTitle)
                    {
                        Paragraph midTitleParagraph = this.CreateMidTextTitleParagraph(verse.TextParts[i], currentBibleInfo.AlternativeFontName);
                        richTextBox.Document.Blocks.Add(midTitleParagraph);
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Queued at Background priority, so it runs after the pending layout of the freshly built
        /// document. It looks through the runs that are direct children of paragraphs for the first
        /// one tagged with a VerseText whose location equals verse, then scrolls that run to the
        /// vertical middle of the box. If no run matches, the box stays at the top.
        /// </summary>
        private void ScrollToverse(RichTextBox rtfView, VerseNumber verse)
        {
            rtfView.Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
            {
                // Resets to the top first, so the character rectangle below is measured against a
                // known offset.
                rtfView.ScrollToVerticalOffset(0);

                foreach (Block b in rtfView.Document.Blocks)
                {
                    Paragraph p = b as Paragraph;
                    if (p != null)
                    {
                        foreach (Inline line in p.Inlines)
                        {
                            Run r = line as Run;
                            if (r != null)
                            {
                                if (r.Tag is VerseText)
                                {
                                    VerseText v = r.Tag as VerseText;

                                    if (verse == v.Location)
                                    {
                                        Rect rect = r.ElementStart.GetCharacterRect(LogicalDirection.Backward);

                                        // Converts the run's viewport position into a document
                                        // position and subtracts half the box height to centre it.
                                        // For example, a run 900 pixels down in a 400-pixel-high
                                        // box gives an offset of 900 - 200 = 700.
                                        double top = rect.Top + rtfView.VerticalOffset;
                                        rtfView.ScrollToVerticalOffset(top - rtfView.ActualHeight / 2);
                                        return null;
                                    }
                                }
                            }
                        }
                    }
                }

                return null;
            }), null);
        }

        /// <summary>
        /// Title paragraph indented 20 on the left. Its top padding is half the title font size,
        /// truncated, or 7 when no size is set; for example, an 18-point title gets 9.
        /// </summary>
        private Paragraph CreateMidTextTitleParagraph(TextPart versePart, string alternativeFontName)
        {
            int topBottomPadding = 7;
            if (this.DisplayConfiguration.MidTextTitleFont.FontSize.HasValue) topBottomPadding = (int)this.DisplayConfiguration.MidTextTitleFont.FontSize.Value / 2;

            Paragraph p = new Paragraph();
            p.Padding = new Thickness(20, topBottomPadding, 2, 0);
            p.Margin = new Thickness(0);
            p.Inlines.Add(PrepareRun(versePart.Text, this.DisplayConfiguration.MidTextTitleFont, alternativeFontName));
            return p;
        }

        /// <summary>
        /// Same layout rule as the title paragraph but with the extra-info font and a 13 left
        /// indent; for example, a 13-point note gets 6 as top padding.
        /// </summary>
        private Paragraph CreateExtraInfoParagraph(TextPart versePart, string alternativeFontName)
        {
            int topBottomPadding = 7;
            if (this.DisplayConfiguration.ExtraInfoFont.FontSize.HasValue) topBottomPadding = (int)this.DisplayConfiguration.ExtraInfoFont.FontSize.Value / 2;

            Paragraph p = new Paragraph();
            p.Padding = new Thickness(13, topBottomPadding, 0, 0);
            p.Margin = new Thickness(0);
            p.Inlines.Add(PrepareRun(versePart.Text, this.DisplayConfiguration.ExtraInfoFont, alternativeFontName));
            return p;
        }

        /// <summary>
        /// Builds one styled run. A non-empty alternative font name takes priority over the
        /// configured font, and if constructing that FontFamily throws, the configured font name is
        /// used instead. Background, colour, size, weight and style are copied from fontDef only
        /// where set, and a null fontDef yields an unstyled run.
        /// </summary>
        private Run PrepareRun(string text, ExFont fontDef, string alternativeFontName)
        {
            Run r = new Run(text);
            
            if (!string.IsNullOrEmpty(alternativeFontName))
            {
                try
                {
                    r.FontFamily = new System.Windows.Media.FontFamily(alternativeFontName);
                }
                catch
                {
                    if (fontDef != null && !string.IsNullOrEmpty(fontDef.FontName))
                    {
                        r.FontFamily = new System.Windows.Media.FontFamily(fontDef.FontName);
                    }
                }
            }
            else if (fontDef != null && !string.IsNullOrEmpty(fontDef.FontName))
            {
                r.FontFamily = new System.Windows.Media.FontFamily(fontDef.FontName);
            }

            if (fontDef != null && fontDef.BacgroundColour.HasValue)
                r.Background = new System.Windows.Media.SolidColorBrush(fontDef.BacgroundColour.Value);

            if (fontDef != null && fontDef.FontColour.HasValue)
                r.Foreground = new System.Windows.Media.SolidColorBrush(fontDef.FontColour.Value);

            if (fontDef != null && fontDef.FontSize.HasValue)   
                r.FontSize = fontDef.FontSize.Value;

            if (fontDef != null && fontDef.FontWeightValue.HasValue)
                r.FontWeight = fontDef.FontWeightValue.Value;

            if (fontDef != null && fontDef.FontStyle.HasValue)
                r.FontStyle = fontDef.FontStyle.Value;

            return r;
        }

        /// <summary>
        /// A selection shorter than 100 characters, including an empty one, opens a search document
        /// for that text. If the selection consists only of digits and colons and begins in a run
        /// tagged with a VerseText, a Bible document for that single verse is opened as well, so a
        /// number can trigger both.
        /// </summary>
        private void richTextBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BibleRichTextBox rtBox = sender as BibleRichTextBox;
            
            if (rtBox.Selection.Text.Length < 100)
            {
                MessengerOpenDocument.Open(this, new OpenDocumentEventArgs(
                    rtBox.Selection.Text,
                    this.ModuleName,
                    DocumentType.Search,
                    rtBox.Selection.Text,
                    this.ModuleImage));
            }

            if (rtBox.Selection.Start != null)
            {
                if (_numberChackinRegEx.IsMatch(rtBox.Selection.Text))
                {
                    Run r = rtBox.Selection.Start.Parent as Run;

                    if (r != null && r.Tag != null)
                    {
                        VerseText verse = r.Tag as VerseText;

                        if (verse != null)
                        {
                            MessengerOpenDocument.Open(this, new OpenBibleDocumentEventArgs(
                                    verse.Location,
                                    this.ModuleName,
                                    DocumentType.Bible,
                                    verse.Location.ToString(true),
                                    this.ModuleImage,
                                    null, new VerseRangeCollection() { new VerseRange(verse.Location) }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the extension part of the box's context menu every time it opens. The verse
        /// range runs from the verse under the caret, or from the verse at the selection start to
        /// the verse at the selection end. The translation's language is taken from the box's
        /// BibleInfo tag. Extension commands are requested only when a verse was found there.
        /// </summary>
        private void richTextBox_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            BibleRichTextBox richTextBox = sender as BibleRichTextBox;

            if (richTextBox == null) return;

            // The first three menu items are kept as the fixed entries, and everything added on
            // earlier openings is removed.
            while (richTextBox.ContextMenu.Items.Count > 3 /* initial items */ )
            {
                richTextBox.ContextMenu.Items.RemoveAt(richTextBox.ContextMenu.Items.Count - 1);
            }

            string title = null;
            string language = "";
            BibleInfo bibleTranslation = richTextBox.Tag as BibleInfo;

            if (bibleTranslation != null)
            {
                language = bibleTranslation.Language;
            }

            string passageString = "";
            VerseRange verses = null;
            DocumentType documentType = DocumentType.BibleVerse;
            TextSelection seletion = richTextBox.Selection;
            
            if (richTextBox.CaretPosition.Parent != null)
            {
                Run runParent = richTextBox.CaretPosition.Parent as Run;
                Run endSelctionParent = null;

                // With a non-empty selection, its start and end runs replace the caret run as the
                // verse source.
                if (!string.IsNullOrEmpty(seletion.Text))
                {
                    runParent = richTextBox.Selection.Start.Parent as Run;
                    endSelctionParent = richTextBox.Selection.End.Parent as Run;
                }

                if (runParent != null)
                {
                    VerseText verse = runParent.Tag as VerseText;
                    if (verse != null && verse.Location != null)
                    {
                        verses = new VerseRange(verse.Location);
                        documentType = DocumentType.Bible;
                        passageString = seletion.Text;
                    }
                }

                // The range is widened only when the start run already produced a verse.
                if (endSelctionParent != null && verses != null)
                {
                    VerseText verse = endSelctionParent.Tag as VerseText;
                    if (verse != null && verse.Location != null)
                    {
                        verses.VerseTo = verse.Location;
                    }
                }
            }

            // Without a verse, a non-empty selection only switches the document type to search. No
            // extension items are added in that case, because the block below needs a verse range.
            if (verses == null)
            {
                if (!string.IsNullOrEmpty(seletion.Text))
                {
                    documentType = DocumentType.BibleSearch;
                    passageString = seletion.Text;
                }
            }
            else
            {
                title = verses.ToString(true);
            }

            if (verses != null)
            {
                // If the range text is empty, the title falls back to the first column's book name
                // and the stored chapter number.
                if (string.IsNullOrEmpty(title))
                {
                    title = this._viewDisplayArgs.ChaptersInTranslations[0].BibleBook.FullName + " " + this._viewDisplayArgs.VerseNumber.Chapter.ToString();
                }

                ExtendCommandEventArgs extendCommandEventArgs = new ExtendCommandEventArgs(
                    verses,
                    title,
                    passageString,
                    documentType,
                    language,
                    bibleTranslation, CommandToExtendType.ContextMenu);

                // Handlers of the extend command fill ExtensionCommands. Each returned group is
                // appended after its own separator, in the order returned.
                MessengerExtendCommand.SendExtendCommand("InterlinearView", extendCommandEventArgs);

                if (extendCommandEventArgs.ExtensionCommands != null)
                {
                    foreach (Collection<object> c in extendCommandEventArgs.ExtensionCommands)
                    {
                        Separator s = new System.Windows.Controls.Separator();

                        richTextBox.ContextMenu.Items.Add(s);

                        foreach (object i in c)
                        {
                            richTextBox.ContextMenu.Items.Add(i);
                        }
                    }
                }
            }
        }

        #endregion Base class abstrat methods implementatin

    }
}
