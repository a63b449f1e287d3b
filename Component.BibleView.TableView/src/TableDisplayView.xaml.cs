/*
 * Shows one chapter of one or more Bible translations side by side as a table in a rich text box:
 * a title paragraph, then a table with a verse-number column and one column per translation, one
 * row per verse position. ShowBibleText queues the whole rebuild on the dispatcher and stores its
 * arguments in _viewDisplayArgs, which OnRefreshView, the context menu and the save and print
 * callbacks read later. Verse-text runs and number runs carry the VerseText in their Tag, so
 * scrolling, double-click and the context menu can map clicked text back to a verse location.
 * Double-clicking a verse number sets _disableScrollingtoSelectedVerse before opening that verse.
 * The rebuild that follows for the same chapter then keeps the scroll position, and ScrollToverse
 * clears the flag instead of scrolling. The class also supplies plugin metadata, a lazily built
 * toggle button, and Save, SaveAs and Print commands.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Component.BibleView.ViewPlugin;
using Source.BibleData;
using System.Windows.Controls;
using Bible.Controls;
using System.Windows.Documents;
using Bible.Module.Common;
using Bible.Common;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Bible.Common.Actions;
using System.Collections.ObjectModel;
using Component.BibleView.Objects;
using Bible.Common.Data;
using Bible.Controls.RTFtools;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.CommonCommands;
using Bible.Module.Common.Plugin.Commands;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using Component.BibleView.TableView.Properties;

namespace Component.BibleView.TableView
{
    /// <summary>
    /// Interaction logic for TableDisplayView.xaml
    /// </summary>
    public partial class TableDisplayView : BibleViewBase, IPluginInfo, ISupportedCommonCommands
    {
        /// <summary>
        /// With LineWrap off, the document page width is fixed at this value so long lines do not
        /// wrap; with LineWrap on, the width is set to NaN so it follows the control.
        /// </summary>
        private const int LINENOWRAPWIDTH = 2000;
        /// <summary>
        /// Set as the UniqueName of the activating button built in ActivatingButton.
        /// </summary>
        private const string TABLE_BUTTON_NAME = "btnTableView";
        /// <summary>
        /// Created on the first read of ActivatingButton; every later read returns the same
        /// instance.
        /// </summary>
        private CommandToolItem _viewPanelShowHide;
        /// <summary>
        /// Arguments of the last non-null ShowBibleText call. A null call clears the document but
        /// leaves this value as it was, so OnRefreshView then rebuilds the previous chapter.
        /// </summary>
        private ViewDisplayArguments _viewDisplayArgs;
        /// <summary>
        /// Built on the first read of CommonCommands and reused afterwards.
        /// </summary>
        private Collection<SupportedCommand> _commonCommands;
        /// <summary>
        /// Matches text made only of digits and colons, including empty text. The double-click
        /// handler uses it to tell a verse-number run such as "3:16" from verse words. A number
        /// built with a separator other than ':' does not match.
        /// </summary>
        private static Regex _numberChackinRegEx = new Regex("^[0-9:]*$");

        public TableDisplayView()
        {
            InitializeComponent();
        }

        #region IPluginInfo Members

        public string ModuleName
        {
            // ModuleName is also passed as the source name in every document the double-click
            // handler opens.
            get { return Properties.Resources.ComponentViewName; }
        }

        public string ModuleVersion
        {
            // Taken from the version of the assembly that contains this type.
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        public string Author
        {
            get { return Properties.Resources.ModuleAuthor; }
        }

        public string Description
        {
            get { return Properties.Resources.ModuleDescription; }
        }

        public BitmapImage ModuleImage
        {
            // The 16-pixel image; it is also attached to the documents opened on double-click.
            get { return CommonFunctions.GetImage(Properties.Resources.TableDisplayView16); }
        }

        public BitmapImage ModuleImageBig
        {
            // The 32-pixel image, also used for the button's LargeImage.
            get { return CommonFunctions.GetImage(Properties.Resources.TableDisplayView32); }
        }

        #endregion

        #region IModulView Members

        public int LoadSequence
        {
            get { return 10; }
        }

        /// <summary>
        /// Gets the activating button.
        /// </summary>
        /// <value>The activating button.</value>
        public override CommandToolItem ActivatingButton
        {
            get
            {
                // The button and its images are built only once, on the first request.
                if (this._viewPanelShowHide == null)
                {
                    this._viewPanelShowHide = new CommandToolItem();
                    this._viewPanelShowHide.DynamicButtonDescription = new ToolButtonDefinition();
                    this._viewPanelShowHide.DynamicButtonDescription.Width = 50;
                    this._viewPanelShowHide.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Right;
                    this._viewPanelShowHide.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
                    // A toggleable button keeps its pressed state, so the same button can show and
                    // hide the view.
                    this._viewPanelShowHide.DynamicButtonDescription.IsToggleable = true;
                    this._viewPanelShowHide.DynamicButtonDescription.Header = Properties.Resources.ButtonViewName;
                    this._viewPanelShowHide.ToolTipText = Properties.Resources.ButtonViewToolTip;
                    this._viewPanelShowHide.DynamicButtonDescription.UniqueName = TABLE_BUTTON_NAME;
                    
                    // Create Button Images:
                    this._viewPanelShowHide.DynamicButtonDescription.Image = new System.Windows.Controls.Image();
                    // BeginInit/EndInit bracket the Source assignment, so the image applies its
                    // source as one initialization step.
                    this._viewPanelShowHide.DynamicButtonDescription.Image.BeginInit();
                    this._viewPanelShowHide.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.TableDisplayView16);
                    this._viewPanelShowHide.DynamicButtonDescription.Image.EndInit();

                    this._viewPanelShowHide.DynamicButtonDescription.LargeImage = new System.Windows.Controls.Image();
                    this._viewPanelShowHide.DynamicButtonDescription.LargeImage.BeginInit();
                    this._viewPanelShowHide.DynamicButtonDescription.LargeImage.Source= CommonFunctions.GetImage(Properties.Resources.TableDisplayView32);
                    this._viewPanelShowHide.DynamicButtonDescription.LargeImage.EndInit();
                }
                return this._viewPanelShowHide;
            }
        }

        #endregion

        /// <summary>
        /// Set by a double-click on a verse number and cleared by the next ShowBibleText for
        /// another chapter or by ScrollToverse. While it is true, the rebuild keeps the current
        /// scroll offset and does not scroll to the verse.
        /// </summary>
        private bool _disableScrollingtoSelectedVerse = false;
        #region IModuleView Members

        public override void OnRefreshView()
        {
            // Rebuilds from the stored arguments; if no chapter has been shown yet, this passes
            // null and only clears the document.
            this.ShowBibleText(this._viewDisplayArgs);
        }

        /// <summary>
        /// Searches the first row group of every table, looking only at the first (number) cell of
        /// each row, for a run whose Tag is a VerseText with the requested location. It centres the
        /// first match and stops. The header row's first cell holds an empty paragraph, so it never
        /// matches.
        /// </summary>
        private void ScrollToverse(VerseNumber verse)
        {
            if (_disableScrollingtoSelectedVerse)
            {
                // The flag suppresses exactly one scroll; clearing it here lets the next display
                // scroll normally again.
                _disableScrollingtoSelectedVerse = false;
            }
            else
            {
                foreach (var blk in this._rtfTableDisplayView.Document.Blocks)
                {
                    Table table = blk as Table;
                    if (table != null && table.Columns.Count > 0)
                    {                        
                        foreach (TableRow r in table.RowGroups[0].Rows)
                        {
                            foreach (Block b in r.Cells[0].Blocks)
                            {
                                Paragraph para = b as Paragraph;
                                if (para != null)
                                {                                    
                                    foreach (Inline i in para.Inlines)
                                    {
                                        Run run = i as Run;
                                        if (run != null)
                                        {
                                            if (run.Tag is VerseText)
                                            {
                                                VerseText v = run.Tag as VerseText;
                                                // Number runs are tagged with a verse in
                                                // ShowBibleText, so a match here is the row of that
                                                // verse.
                                                if (verse == v.Location)
                                                {
                                                    // The character rectangle is relative to the visible
                                                    // area; adding VerticalOffset gives the position in
                                                    // the document.
                                                    Rect rc = run.ElementStart.GetCharacterRect(System.Windows.Documents.LogicalDirection.Forward);
                                                    double position = rc.Top + this._rtfTableDisplayView.VerticalOffset;
                                                    // Subtracting half the control height centres the
                                                    // verse. Example: rect top 300, offset 1000, height
                                                    // 400 gives 1300 - 200 = 1100, leaving the verse 200
                                                    // units down, mid-view.
                                                    this._rtfTableDisplayView.ScrollToVerticalOffset(position - this._rtfTableDisplayView.ActualHeight / 2);
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }                
            }
        }

        public override void ShowBibleText(ViewDisplayArguments viewDisplayArgs)
        {
            // The rebuild is queued at Background priority, so this method returns before the
            // document changes, and queued calls run in the order they were made.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                           (Action)(() =>
            {

                if (viewDisplayArgs == null)
                {
                    // Only the document is cleared; _viewDisplayArgs keeps the last shown chapter.
                    this._rtfTableDisplayView.Document.Blocks.Clear();
                    return;
                }

                // if _disableScrollingtoSelectedVerse (following) is true, we are inside previous if and we want to skip scrolling to the verse 
                // and display it on the current position (otherwise it would jump to new location).
                if (!_disableScrollingtoSelectedVerse || _viewDisplayArgs == null || !_viewDisplayArgs.VerseNumber.IsTheSameChapter(viewDisplayArgs.VerseNumber))
                {
                    // The view jumps back to the top unless a verse-number double-click asked to
                    // keep the position and the new chapter is the same as the previous one.
                    // Clearing the flag here means a chapter change after such a double-click
                    // scrolls normally.
                    _disableScrollingtoSelectedVerse = false;
                    this._rtfTableDisplayView.ScrollToVerticalOffset(0);
                }
                this._viewDisplayArgs = viewDisplayArgs;
                Collection<Chapter> chaptersInTranslations = viewDisplayArgs.ChaptersInTranslations;
                // The separator comes from the shared settings and is placed between chapter and
                // verse in every row number.
                string chapterVerseSeparator = (string)SettingsBucket.DataBucket["ChapterVerseSeparator"];

                // The first translation supplies the book for the title and the font for header
                // runs, so the list must have at least one chapter with a BibleBook.
                BibleBook book = chaptersInTranslations[0].BibleBook;
                book.Bible = chaptersInTranslations[0].BibleBook.Bible;

                if (!LineWrap)
                    this._rtfTableDisplayView.Document.PageWidth = LINENOWRAPWIDTH;
                else
                    this._rtfTableDisplayView.Document.PageWidth = double.NaN;

                // The document is rebuilt from scratch on every call; nothing from the previous
                // chapter is kept.
                this._rtfTableDisplayView.Document.Blocks.Clear();

                Paragraph bookTitle = new Paragraph();
                bookTitle.Margin = new System.Windows.Thickness(2, 2, 2, 10);
                // Title text is the book's full name, a space and the chapter number, in the
                // header font.
                Run title = PrepareRun(book.FullName + " " + this._viewDisplayArgs.VerseNumber.Chapter.ToString(), DisplayConfiguration.HeaderFont, book.Bible.AlternativeFontName);
                bookTitle.Inlines.Add(title);
                this._rtfTableDisplayView.Document.Blocks.Add(bookTitle);

                Table table = new Table();
                this._rtfTableDisplayView.Document.Blocks.Add(table);

                // One row group holds the header and all verse rows; ScrollToverse reads only
                // RowGroups[0].
                table.RowGroups.Add(new TableRowGroup() );

                // The number column is the numbering font size (12 if unset) times this factor.
                // Example with size 12: chapter 5 gives 39.6 px, chapter 150 gives 49.2 px,
                // chapter 119 gives 58.8 px.
                float numberWidthFactor = 3.3f;
                if (viewDisplayArgs.VerseNumber.Chapter.Value > 100)
                {
                    if (viewDisplayArgs.VerseNumber.Chapter.Value == 119)
                    {
                        // psalm 119 needs more
                        numberWidthFactor = 4.9f;
                    }
                    else
                    {
                        numberWidthFactor = 4.1f;
                    }
                }
                // add columns for verse numbers
                table.Columns.Add(new TableColumn() { Name = "colNumbers", Width = new GridLength((DisplayConfiguration.NumberingFont.FontSize ?? 12) * numberWidthFactor, System.Windows.GridUnitType.Pixel) });

                // add column per translation
                int maxVerses = 0;
                // Each translation gets its own column named after its code. The row count is the
                // longest verse list: translations with 31, 30 and 31 verses give 31 rows.
                foreach (Chapter c in chaptersInTranslations)
                {
                    table.Columns.Add(new TableColumn() { Name = "col" + c.Code });
                    if (c.Verses != null && maxVerses < c.Verses.Count)
                    {
                        maxVerses = c.Verses.Count;
                    }
                }

                // This padding is shared by the header cells, number cells and verse cells.
                Thickness paddingForRows = new System.Windows.Thickness(2,2,2,5);

                // prepare header
                var headerTablerow = new TableRow();

                // The header row is added first, so it is row 0 and the verses follow it.
                table.RowGroups[0].Rows.Add(headerTablerow);

                // add empty cell for verse numbers
                headerTablerow.Cells.Add(new TableCell(new Paragraph()));

                foreach (Chapter c in chaptersInTranslations)
                {
                    Paragraph headerPara = new Paragraph();

                    Run translationHeader = PrepareRun(c.TranslationName, DisplayConfiguration.TranslationFont, book.Bible.AlternativeFontName);
                    // Translation names are drawn 1.3 times the size of the translation font.
                    translationHeader.FontSize *= 1.3;
                    headerPara.Inlines.Add(translationHeader);
                    var header = new TableCell(headerPara);
                    header.Padding = paddingForRows;
                    headerTablerow.Cells.Add(header);
                }

                // One row per verse index. Even indices (the 1st, 3rd, … verse rows) get a light,
                // partly transparent background, so the rows alternate.
                for (int i = 0; i < maxVerses; i++)
                {
                    TableRow r = new System.Windows.Documents.TableRow();
                    if (i % 2 == 0)
                    {
                        r.Background = new SolidColorBrush(new Color { R = 245, G = 245, B = 245, A = 170 });
                    }
                    table.RowGroups[0].Rows.Add(r);
                    Paragraph numberParagraph = new Paragraph();
                    // The number is that of the first translation's verse in this row (past its
                    // last verse, the row index plus one); the translations are lined up by row.
                    Run numberRun = PrepareRun(MakeNumbering(chaptersInTranslations[0].ChapterNumber, chaptersInTranslations[0].Verses.Count > i ? chaptersInTranslations[0].Verses[i].Location.Verse.Value : i + 1, chapterVerseSeparator), DisplayConfiguration.NumberingFont, book.Bible.AlternativeFontName);
                    numberParagraph.Inlines.Add(numberRun);
                    TableCell numberCell = new System.Windows.Documents.TableCell();
                    numberCell.Padding = paddingForRows;
                    numberCell.Blocks.Add(numberParagraph);
                    r.Cells.Add(numberCell);

                    // Each row gets exactly one cell per translation after the number cell, in the
                    // same order as the columns.
                    foreach (Chapter translation in chaptersInTranslations)
                    {
                        // A translation without the book, or without a verse at this row, adds
                        // an empty cell, so each translation keeps its column.
                        if (translation.BibleBook == null)
                        {
                            r.Cells.Add(new TableCell());
                            continue;
                        }
                        // Each translation uses its own Bible's alternative font, so mixed scripts
                        // render in their own fonts within one row.
                        string alternativeFontName = translation.BibleBook.Bible.AlternativeFontName;
                        // Verses are matched by list index, not by verse number. If one
                        // translation lacks a verse, its later rows sit beside different verse
                        // numbers in the other columns.
                        if (translation.Verses != null && translation.Verses.Count > i)
                        {
                            Paragraph verse = new Paragraph();
                            TableCell cell = new System.Windows.Documents.TableCell();
                            cell.Padding = paddingForRows;
                            // The cell is placed in the row at once; paragraphs are appended to it
                            // as the parts below are processed.
                            r.Cells.Add(cell);
                            verse.Margin = new System.Windows.Thickness(0);
                            verse.Padding = new System.Windows.Thickness(0);

                            // check if verse is selected
                            bool thisSelected = false;
                            // A verse is selected if any non-null range in VersesToSelect contains
                            // its location; the search stops at the first hit.
                            if (viewDisplayArgs.VersesToSelect != null)
                            {
                                foreach (VerseRange vr in viewDisplayArgs.VersesToSelect)
                                {
                                    if (vr != null)
                                    {
                                        if (vr.IsVerseWithinRange(translation.Verses[i].Location))
                                        {
                                            thisSelected = true;
                                            break;
                                        }
                                    }
                                }
                            }                            

                            // This turns true at the first Text, Quote or JesusWords part and then
                            // stays true; titles and info met before any verse text are placed
                            // above the verse paragraph, later ones break it into a new paragraph.
                            bool prelimIsProcessed = false;
                            foreach (TextPart vp in translation.Verses[i].TextParts)
                            {
                                prelimIsProcessed |= (vp.TextType == TextPartType.Text || vp.TextType == TextPartType.Quote) || vp.TextType == TextPartType.JesusWords;
                                // This tag is overwritten for every part, so it ends up as the
                                // verse of the last translation in the row that has any text part.
                                // ScrollToverse and the double-click handler read it.
                                numberRun.Tag = translation.Verses[i];

                                Run run = null;
                                switch (vp.TextType)
                                {
                                    case TextPartType.MidTextTitle:

                                        // A title that follows verse text closes the current
                                        // paragraph into the cell, adds the title and starts a
                                        // fresh paragraph for the rest of the verse.
                                        if (prelimIsProcessed)
                                        {
                                            cell.Blocks.Add(verse);
                                            // show new line only
                                            Paragraph midTitle = CreateMidTextTitleParagraph(vp, alternativeFontName);
                                            // The title gets a margin of half the title font size
                                            // above and below (6 and 6 for size 12), on top of the
                                            // bottom padding CreateMidTextTitleParagraph sets.
                                            midTitle.Margin = new System.Windows.Thickness(0, (DisplayConfiguration.MidTextTitleFont.FontSize ?? 12)/2, 0, (DisplayConfiguration.MidTextTitleFont.FontSize ?? 12)/2);
                                            cell.Blocks.Add(midTitle);
                                            verse = new Paragraph();
                                            verse.Margin = new System.Windows.Thickness(0);
                                            verse.Padding = new System.Windows.Thickness(0);
                                        }
                                        else
                                        {
                                            // these are processed separatey:
                                            Paragraph midTitle = CreateMidTextTitleParagraph(vp, alternativeFontName);
                                            // No verse text has been seen yet, so the title goes
                                            // into the cell above the verse paragraph, which is
                                            // still empty and not yet in the cell.
                                            cell.Blocks.Add(midTitle);
                                        }

                                        break;
                                    case TextPartType.ExtraInfoText:
                                        // When the verse has no text at all, the extra info
                                        // becomes an ordinary run in the verse paragraph and needs
                                        // no paragraph of its own.
                                        if (string.IsNullOrEmpty(translation.Verses[i].Text))
                                        {
                                            // just show it in current line
                                            run = PrepareRun(vp.Text, DisplayConfiguration.ExtraInfoFont, alternativeFontName);
                                        }
                                        else
                                        {
                                            // Same splitting as for titles: info that follows
                                            // verse text breaks the verse paragraph, and earlier
                                            // info stands above it.
                                            if (prelimIsProcessed)
                                            {
                                                cell.Blocks.Add(verse);
                                                // show new line only
                                                Paragraph extraInfo = CreateExtraInfoParagraph(vp, alternativeFontName);
                                                cell.Blocks.Add(extraInfo);
                                                verse = new Paragraph();
                                                verse.Margin = new System.Windows.Thickness(0);
                                                verse.Padding = new System.Windows.Thickness(0);
                                            }
                                            else
                                            {
                                                // these are processed separatey:
                                                Paragraph extraInfo = CreateExtraInfoParagraph(vp, alternativeFontName);
                                                cell.Blocks.Add(extraInfo);
                                            }
                                        }
                                        break;
                                    case TextPartType.Quote:
                                        // For a selected verse the selection font replaces the
                                        // quote font, so the selection colour wins over quote
                                        // styling.
                                        if (thisSelected)
                                        {
                                            // put selection color on quote...:
                                            run = PrepareRun(vp.Text, DisplayConfiguration.SelectedVerseFont, alternativeFontName);
                                        }
                                        else
                                        {
                                            run = PrepareRun(vp.Text, DisplayConfiguration.QuoteFont, alternativeFontName);
                                        }
                                        break;
                                    case TextPartType.JesusWords:
                                        // For a selected verse the selection font also replaces
                                        // the Jesus-words font.
                                        if (thisSelected)
                                        {
                                            // put selection color on quote...:
                                            run = PrepareRun(vp.Text, DisplayConfiguration.SelectedVerseFont, alternativeFontName);
                                        }
                                        else
                                        {
                                            run = PrepareRun(vp.Text, DisplayConfiguration.JesusWordFont, alternativeFontName);
                                        }                                        
                                        break;
                                    // Undefined, Text and any other part type use the plain text
                                    // font, or the selection font when the verse is selected.
                                    case TextPartType.Undefined:
                                    case TextPartType.Text:
                                    default:
                                        if (thisSelected)
                                        {
                                            run = PrepareRun(vp.Text, DisplayConfiguration.SelectedVerseFont, alternativeFontName);
                                        }
                                        else
                                        {
                                            run = PrepareRun(vp.Text, DisplayConfiguration.TextFont, alternativeFontName);
                                        }
                                        break;
                                }
                                // Title and info parts leave run null, so only inline text reaches
                                // the verse paragraph. The Tag lets later lookups map the run back
                                // to its verse.
                                if (run != null)
                                {
                                    run.Tag = translation.Verses[i];
                                    verse.Inlines.Add(run);
                                }                                
                            }
                            // The last paragraph is added once, after all parts; a paragraph
                            // already in the cell cannot be added again.
                            cell.Blocks.Add(verse);
                        }
                        else
                        {
                            // A translation without a verse at this index still gets an empty
                            // cell, keeping the columns aligned.
                            r.Cells.Add(new TableCell());
                        }
                    }
                }

                // These passes run on the finished document, so they cover every row that was just
                // built.
                this._rtfTableDisplayView.ApplyStrongsNumbersReferenceLinks();
                // Apply text selection (if any filtering text set!)
                this.ApplyTextSelection(this._rtfTableDisplayView, viewDisplayArgs.RegExTextSelection, viewDisplayArgs.RegExSelectionCaseSensitive);
                // The start of the first selected range is the scroll target. Without a selection,
                // the view scrolls to the requested verse only when it denotes a verse. Otherwise
                // it stays where the reset above left it.
                if (viewDisplayArgs.VersesToSelect != null && viewDisplayArgs.VersesToSelect.Count>0)
                {
                    ScrollToverse(viewDisplayArgs.VersesToSelect[0].VerseFrom);
                }
                else if (viewDisplayArgs.VerseNumber.IsVerse())
                {
                    ScrollToverse(viewDisplayArgs.VerseNumber);
                }
            }
            ));
        }

        private void ApplyTextSelection(BibleRichTextBox control, string regExString, bool selCaseSensitive)
        {
            // A null or empty pattern, or a missing control, leaves the document as it is.
            if (!string.IsNullOrEmpty(regExString) && control != null)
            {
                RegexOptions options = RegexOptions.Compiled;
                // check is case sensitive
                if (!selCaseSensitive)
                {
                    options = options | RegexOptions.IgnoreCase;
                }
                // An invalid pattern makes the Regex constructor throw ArgumentException, and
                // nothing in this method catches it.
                var regEx = new Regex(regExString, options);
                RtfFindAndReplaceManager finder = new RtfFindAndReplaceManager(control.Document);
                // FindNext is called until it returns null, and each match gets the configured
                // selection colour as background. Example: pattern "love" with case-insensitive
                // set also paints "Love".
                TextRange range = finder.FindNext(regEx);
                while (range != null)
                {
                    range.ApplyPropertyValue(TextElement.BackgroundProperty, new System.Windows.Media.SolidColorBrush(DisplayConfiguration.SelectionColour));
                    range = finder.FindNext(regEx);
                }
            }
        }

        /// <summary>
        /// Walks the verse parts from the start while their type is in specialTextTypes and stops
        /// at the first part of another type. Titles are always added to the cell. Extra info is
        /// added only when the verse has text. Other listed types are passed over without adding
        /// anything. A null verse adds nothing.
        /// </summary>
        private void ShowPreliminaryInformationText(TextPartType[] specialTextTypes, VerseText verse, TableCell tableCell, BibleInfo currentBibleInfo)
        {
            if (verse != null)
            {
                for (int j = 0; j < verse.TextParts.Count; j++)
                {
                    if (specialTextTypes.Contains<TextPartType>(verse.TextParts[j].TextType))
                    {
                        if (verse.TextParts[j].TextType == TextPartType.ExtraInfoText && !string.IsNullOrEmpty(verse.Text))
                        {
                            Paragraph verseExtraInfo =
                                this.CreateExtraInfoParagraph(verse.TextParts[j], currentBibleInfo.AlternativeFontName);
                            tableCell.Blocks.Add(verseExtraInfo);
                        }
                        else if (verse.TextParts[j].TextType == TextPartType.MidTextTitle)
                        {
                            // Mid titles
                            Paragraph titleParagraph =
                                this.CreateMidTextTitleParagraph(verse.TextParts[j], currentBibleInfo.AlternativeFontName);
                            tableCell.Blocks.Add(titleParagraph);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        private Paragraph CreateExtraInfoParagraph(TextPart versePart, string alternativeFontName)
        {
            // Bottom padding is half the font size, with the cast applied before the division:
            // size 13.5 gives 13 / 2 = 6. Without a size it is 7.
            int padding = 7;
            if (DisplayConfiguration.ExtraInfoFont.FontSize.HasValue)
            {
                padding = (int)DisplayConfiguration.ExtraInfoFont.FontSize.Value / 2;
            }
            Paragraph verseExtraInfo = new Paragraph();
            verseExtraInfo.Padding = new System.Windows.Thickness(0, 0, 0, padding);
            verseExtraInfo.Margin = new System.Windows.Thickness(0);
            // The leading tab indents the extra info within its paragraph.
            verseExtraInfo.Inlines.Add(this.PrepareRun("\t" + versePart.Text, DisplayConfiguration.ExtraInfoFont, alternativeFontName));
            return verseExtraInfo;
        }

        private Paragraph CreateMidTextTitleParagraph(TextPart versePart, string alternativeFontName)
        {
            // Same padding rule as for extra info: half the title font size after truncation, or 7
            // when no size is set.
            int padding = 7;
            if (DisplayConfiguration.MidTextTitleFont.FontSize.HasValue)
            {
                padding = (int)DisplayConfiguration.MidTextTitleFont.FontSize.Value / 2;
            }
            Paragraph titleParagraph = new Paragraph();
            titleParagraph.Padding = new Thickness(0, 0, 0, padding);
            titleParagraph.Margin = new System.Windows.Thickness(0); 
            titleParagraph.Inlines.Add(this.PrepareRun(versePart.Text, DisplayConfiguration.MidTextTitleFont, alternativeFontName));
            return titleParagraph;
        }

        /// <param name="alternativeFontName">
        /// Alternative font is for languages that must be written differently and not all fonts contains even characters. For example Georgian must be written with 'Sylvaen' font.
        /// </param>
        private Run PrepareRun(string text, ExFont fontDef, string alternativeFontName)
        {
            // The alternative font is tried first. If building that FontFamily throws, the font
            // definition's name is used instead. With no alternative font, the definition's name
            // is used directly. Every other property is set only when fontDef is non-null and that
            // value is present, so unset values stay inherited; a null fontDef gives a plain run.
            Run r = new Run(text);
            if (!string.IsNullOrEmpty(alternativeFontName))
            {
                try
                {
                    r.FontFamily = new FontFamily(alternativeFontName);
                }
                catch
                {
                    if (fontDef != null && !string.IsNullOrEmpty(fontDef.FontName))
                    {
                        r.FontFamily = new FontFamily(fontDef.FontName);
                    }
                }
            }
            else
            {
                if (fontDef != null && !string.IsNullOrEmpty(fontDef.FontName))
                {
                    r.FontFamily = new FontFamily(fontDef.FontName);
                }
            }
            if (fontDef!=null && fontDef.BacgroundColour!=null)
                r.Background = new SolidColorBrush(fontDef.BacgroundColour.Value);

            if(fontDef!=null && fontDef.FontColour!=null)
             r.Foreground = new SolidColorBrush(fontDef.FontColour.Value);

            if (fontDef != null && fontDef.FontSize.HasValue)
                r.FontSize = fontDef.FontSize.Value;

            if (fontDef != null && fontDef.FontWeightValue.HasValue)
                r.FontWeight = fontDef.FontWeightValue.Value;

            if (fontDef != null && fontDef.FontStyle.HasValue)
                r.FontStyle = fontDef.FontStyle.Value;
            return r;
        }

        private string MakeNumbering(int chapter, int verse, string separator)
        {
            // Example: chapter 3, separator ":", verse 16 gives "3:16".
            return string.Format("{0}{1}{2}", chapter, separator, verse);
        }
        #endregion

        /// <summary>
        /// Handles double click on the RTF view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _rtfTableDisplayView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Enable double click on Strong numbers (to import them in Bible dictionary)
            if (this._rtfTableDisplayView.Selection.Text.Length < 100)
            {
                // Any selection shorter than 100 characters, even an empty one, is opened as a
                // StrongsNumber document, with the text as both name and content. This runs before
                // the verse-number check, so a double-click on a number does both.
                MessengerOpenDocument.Open(this, new OpenDocumentEventArgs(this._rtfTableDisplayView.Selection.Text, ModuleName, DocumentType.StrongsNumber, this._rtfTableDisplayView.Selection.Text, ModuleImage));
            }

            // Only a selection made of digits and colons, whose start run carries a VerseText tag,
            // counts as a click on a verse number; verse text runs carry the same tag but their
            // words fail the pattern.
            Run currRun = this._rtfTableDisplayView.Selection.Start.Parent as Run; 
            if (currRun != null && _numberChackinRegEx.IsMatch(this._rtfTableDisplayView.Selection.Text))
            { 
                // we are on Reference.
                if (currRun.Tag != null)
                {
                    VerseText vt = currRun.Tag as VerseText;
                    if (vt != null)
                    {
                        // we are on verse number.
                        this._disableScrollingtoSelectedVerse = true;
                        MessengerOpenDocument.Open(this, new OpenBibleDocumentEventArgs(vt.Location, ModuleName,
                                            DocumentType.Bible, vt.Location.ToString(true),
                                            ModuleImage, null, new VerseRangeCollection { new VerseRange(vt.Location) }));
                    }
                }
            }
        }

        /// <summary>
        /// Trims the context menu back to its first three items, which removes the items added on
        /// the previous opening. It then finds the verse under the caret, or the verses at the
        /// start and end of the selection, and asks extensions for commands for that range. Each
        /// returned group is appended after a separator. A selection that touches no tagged verse
        /// adds nothing to the menu.
        /// </summary>
        private void _rtfTableDisplayView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Randles right click
            while (this._rtfTableDisplayView.ContextMenu.Items.Count > 3) // deault count is 3 item
            {
                this._rtfTableDisplayView.ContextMenu.Items.RemoveAt(this._rtfTableDisplayView.ContextMenu.Items.Count - 1);
            }

            string title = null;
            string selectedText = null;
            string language = String.Empty;
            BibleInfo selectedBible = null;
            VerseRange verseRange = null;
            // Changed to Bible when a verse is found, or to TextSelection for untagged selected
            // text; only the Bible case is ever sent.
            DocumentType docType = DocumentType.BibleVerse;

            TextSelection selection = this._rtfTableDisplayView.Selection;
            if (this._rtfTableDisplayView.CaretPosition.Parent != null)
            {
                Run currRun = this._rtfTableDisplayView.CaretPosition.Parent as Run;
                Run endRun = null;

                // check is there any selected text and verse mode is in use.
                if (!string.IsNullOrEmpty(selection.Text))
                {
                    // With a selection, its start and end runs replace the caret run, so the range
                    // can span several verses.
                    currRun = this._rtfTableDisplayView.Selection.Start.Parent as Run;
                    endRun = this._rtfTableDisplayView.Selection.End.Parent as Run;
                }


                if (currRun != null)
                {
                    VerseText v = currRun.Tag as VerseText;
                    if (v != null)
                    {
                        // Current selection is on Verse
                        verseRange = new VerseRange(v.Location);
                        docType = DocumentType.Bible;

                        // Language, Bible and the selected text are filled only when the verse has
                        // a Bible; otherwise selectedText stays null even with text selected.
                        if (v.Bible != null)
                        {
                            language = v.Bible.Language;
                            selectedBible = v.Bible;
                            selectedText = selection.Text;
                        }
                    }
                }
                if (endRun != null)
                {
                    VerseText v = endRun.Tag as VerseText;
                    // The end run only extends an existing range: selecting from the run of 3:16
                    // to that of 3:18 sets From to 3:16 and VerseTo to 3:18.
                    if (v != null && verseRange != null)
                    {
                        // Set VerseRange object to selected text...
                        verseRange.VerseTo = v.Location;
                    }
                }
            }

            if (verseRange == null)
            {
                if (!string.IsNullOrEmpty(selection.Text))
                {
                    docType = DocumentType.TextSelection;
                    selectedText = selection.Text;
                }
            }
            else
            {
                // The title is the range's text; the book-and-chapter title below is used only if
                // this text is empty.
                title = verseRange.ToString(false);
            }

            if (verseRange != null)
            {
                if (string.IsNullOrEmpty(title))
                {
                    title = this._viewDisplayArgs.ChaptersInTranslations[0].BibleBook.FullName + " " + this._viewDisplayArgs.VerseNumber.Chapter.ToString();
                }

                ExtendCommandEventArgs extendCommandArgs = new ExtendCommandEventArgs(verseRange, title, selectedText, docType, language, selectedBible);
                // The request is sent under the name "InterlinearView"; receivers fill
                // ExtensionCommands in the same args object.
                MessengerExtendCommand.SendExtendCommand("InterlinearView", extendCommandArgs);

                if (extendCommandArgs.ExtensionCommands != null)
                {
                    foreach (Collection<object> commandCollection in extendCommandArgs.ExtensionCommands)
                    {
                        // Each command group is preceded by its own separator so groups stay
                        // visually apart.
                        Separator separator = new Separator();
                        this._rtfTableDisplayView.ContextMenu.Items.Add(separator);
                        foreach (object c in commandCollection)
                        {
                            // add command
                            this._rtfTableDisplayView.ContextMenu.Items.Add(c);
                        }
                    }
                }
            }
        }

        #region ICommonCommand Members

        /// <value>The common commands.</value>
        public Collection<SupportedCommand> CommonCommands
        {
            get
            {
                // Built once: Save and SaveAs share SaveCallbackFunction, Print uses
                // PrintCallbackFunction, and all three share QueryEnableCommmand.
                if (this._commonCommands == null)
                {
                    this._commonCommands = new Collection<SupportedCommand>();
                    SupportedCommand saveCommand = new SupportedCommand();
                    saveCommand.SupportedCommandType = CommandType.Save;
                    saveCommand.QueryEnableCommmand = QueryEnableCommmand;
                    saveCommand.ExecuteCommand = SaveCallbackFunction;
                    this._commonCommands.Add(saveCommand);

                    SupportedCommand saveAsCommand = new SupportedCommand();
                    saveAsCommand.SupportedCommandType = CommandType.SaveAs;
                    saveAsCommand.QueryEnableCommmand = QueryEnableCommmand;
                    saveAsCommand.ExecuteCommand = SaveCallbackFunction;
                    this._commonCommands.Add(saveAsCommand);

                    SupportedCommand printCommand = new SupportedCommand();
                    printCommand.SupportedCommandType = CommandType.Print;
                    printCommand.QueryEnableCommmand = QueryEnableCommmand;
                    printCommand.ExecuteCommand = PrintCallbackFunction;
                    this._commonCommands.Add(printCommand);
                }
                return this._commonCommands;
            }
        }

        private ExecuteCommandResponse SaveCallbackFunction()
        {
            // Hands the rich text box itself over as RTF content with a suggested file name of the
            // verse number text plus ".rtf". It reads _viewDisplayArgs, which QueryEnableCommmand
            // requires to be set.
            return new ExecuteCommandResponse(true, _rtfTableDisplayView, ContentType.RtfControl, _viewDisplayArgs.VerseNumber.ToString(true) + ".rtf");
        }

        private ExecuteCommandResponse PrintCallbackFunction()
        {
            // The print name is the control's FileName when it has one, otherwise the verse number
            // text.
            return new ExecuteCommandResponse(true, _rtfTableDisplayView, ContentType.RtfControl, 
                string.IsNullOrEmpty(_rtfTableDisplayView.FileName)?this._viewDisplayArgs.VerseNumber.ToString(true): this._rtfTableDisplayView.FileName);
        }

        private bool QueryEnableCommmand(CommandType type)
        {
            // Without the control every command is disabled; command types other than the three
            // listed are always disabled.
            if (this._rtfTableDisplayView != null)
            {
                switch (type)
                {
                    case CommandType.Save:
                    case CommandType.SaveAs:
                    case CommandType.Print:
                        // Save, save as and print are enabled only with an enabled control and a
                        // current chapter with a verse number.
                        return this._rtfTableDisplayView.IsEnabled && this._viewDisplayArgs != null && this._viewDisplayArgs.VerseNumber != null;
                    default:
                        return false;
                }
            }
            return false;
        }

        #endregion
    }
}
