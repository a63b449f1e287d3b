/*
 * Renders one chapter in several translations side by side as a WPF flow-document table inside
 * _rtfRowView. The table starts with a heading that gives the book name and chapter. Then, for
 * each verse index, it adds a header row that collects the titles and notes that come before a
 * verse's text, followed by one row per translation with the verse number, the translation code
 * and the verse text. Each run is tagged with its VerseText, which is how scrolling, double-click
 * and the context menu find the verse location again. A double-click that opens a verse sets
 * _disableScrollingtoSelectedVerse, which the next ShowBibleText and ScrollToverse calls read and
 * reset. Save, Save as and Print hand the rich text box to the host as RTF content.
 */
namespace Component.BibleView.InterlinearView
{
  #region Using directives
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using System.Windows.Documents;
  using Bible.Common;
  using Bible.Common.Actions;
  using Bible.Common.Data;
  using Bible.Module.Common;
  using Bible.Module.Common.Plugin;
  using Bible.Module.Common.Plugin.Commands;
  using Bible.Controls;
  using Source.BibleData;
  using Bible.Controls.RTFtools;
  using System.Windows.Controls;
  using System.Collections.ObjectModel;
    using System.Text.RegularExpressions;
  using System.Windows.Input;
  using Bible.Module.Common.Plugin.CommonCommands;
  using Component.BibleView.Objects;
  using Component.BibleView.ViewPlugin;

  #endregion

  /// <summary>
  /// Interaction logic for RowView.xaml
  /// </summary>
  public partial class RowView : BibleViewBase, IPluginInfo, ISupportedCommonCommands
  {
    /// <summary>
    /// Used as the document page width when LineWrap is off, so lines only wrap past 2000
    /// device-independent units; with wrapping on, the width is NaN and follows the control.
    /// </summary>
    private const int LINENOWRAPWIDTH = 2000;
    /// <summary>
    /// Unique name given to the toolbar button built in ActivatingButton.
    /// </summary>
    private const string INTERLINEAR_BUTTON_NAME = "btnInterlinearView";

    #region IInterfaceDescription Members
    /// <summary>
    /// Also passed as the source name of every document this view opens from a double-click.
    /// </summary>
    public string ModuleName
    {
      get
      {
        return Properties.Resources.ComponentViewName;
      }
    }

    /// <summary>
    /// Reads the version of the assembly that declares the runtime type of this instance.
    /// </summary>
    public string ModuleVersion
    {
      get
      {
        return this.GetType().Assembly.GetName().Version.ToString();
      }
    }

    public string Author
    {
      get { return Properties.Resources.ModuleAuthor; }
    }

    public string Description
    {
      get { return Properties.Resources.ModuleDescription; }
    }

    /// <summary>
    /// Each get calls GetImage again; no image is cached in this class.
    /// </summary>
    public BitmapImage ModuleImage
    {
      get { return CommonFunctions.GetImage(Properties.Resources.RowView16); }
    }

    public BitmapImage ModuleImageBig
    {
      get { return CommonFunctions.GetImage(Properties.Resources.RowView32); }
    }
    #endregion

    public int LoadSequence => 10;

    #region IViewPlugin Members
    private CommandToolItem _viewPanelShowHide = null;
    /// <summary>
    /// Built on the first get and then returned unchanged. It is a toggleable, image-only button 50
    /// units wide, and its small and large images come from the same resources as ModuleImage and
    /// ModuleImageBig.
    /// </summary>
    public override CommandToolItem ActivatingButton
    {
      get
      {
        if (_viewPanelShowHide == null)
        {
          _viewPanelShowHide = new CommandToolItem();
          _viewPanelShowHide.DynamicButtonDescription = new ToolButtonDefinition();
          _viewPanelShowHide.DynamicButtonDescription.Width = 50;
          _viewPanelShowHide.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Left;
          _viewPanelShowHide.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageOnly;
          _viewPanelShowHide.DynamicButtonDescription.IsToggleable = true;
          _viewPanelShowHide.DynamicButtonDescription.Header = Properties.Resources.ButtonViewName;
          _viewPanelShowHide.ToolTipText = Properties.Resources.ButtonViewToolTip;
          _viewPanelShowHide.DynamicButtonDescription.UniqueName = INTERLINEAR_BUTTON_NAME;
          _viewPanelShowHide.DynamicButtonDescription.Image = new System.Windows.Controls.Image();
          // BeginInit and EndInit bracket the setting of Source, so the image initialises once
          // with its source already in place.
          _viewPanelShowHide.DynamicButtonDescription.Image.BeginInit();
          _viewPanelShowHide.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.RowView16);
          _viewPanelShowHide.DynamicButtonDescription.Image.EndInit();
          _viewPanelShowHide.DynamicButtonDescription.LargeImage = new System.Windows.Controls.Image();
          _viewPanelShowHide.DynamicButtonDescription.LargeImage.BeginInit();
          _viewPanelShowHide.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Properties.Resources.RowView32);
          _viewPanelShowHide.DynamicButtonDescription.LargeImage.EndInit();
        }

        return _viewPanelShowHide;
      }
    }
    #endregion

    /// <summary>
    /// Accepts strings made only of digits and colons, and also the empty string. The double-click
    /// handler uses it to tell a chapter:verse number cell apart from verse text.
    /// </summary>
    private static Regex _numberChackinRegEx = new Regex("^[0-9:]*$");

    public RowView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Holds the last non-null arguments shown. A null display clears the document but keeps this
    /// value, so a later refresh or save uses the previous chapter. Before the first display it is
    /// null, and a refresh then only clears the document.
    /// </summary>
    private ViewDisplayArguments _viewDisplayArgs;
    public override void OnRefreshView()
    {
      ShowBibleText(_viewDisplayArgs);
    }

    /// <summary>
    /// If the suppression flag is set, the call consumes it and does not scroll; this skips exactly
    /// one scroll. Otherwise it searches only the first cell of each table row, where only the
    /// first translation's number runs carry a VerseText tag. It stops at the first run whose
    /// location equals the verse.
    /// </summary>
    private void ScrollToverse(VerseNumber verse)
    {
      if (_disableScrollingtoSelectedVerse)
      {
        _disableScrollingtoSelectedVerse = false;
        return;
      }

      foreach (var block in _rtfRowView.Document.Blocks)
      {
        var table = block as System.Windows.Documents.Table;
        if ((table != null) && (table.Columns.Count > 0))
        {
          foreach (var row in table.RowGroups[0].Rows)
          {
            foreach (var cellBlock in row.Cells[0].Blocks)
            {
              var paragraph = cellBlock as Paragraph;
              if (paragraph != null)
              {
                foreach (var inline in paragraph.Inlines)
                {
                  var run = inline as Run;
                  if (run != null)
                  {
                    if (run.Tag != null)
                    {
                      if (run.Tag is VerseText)
                      {
                        var verseText = run.Tag as VerseText;
                        if (verse == verseText.Location)
                        {
                          // The rect is relative to the viewport, so adding VerticalOffset gives
                          // the document position. Subtracting half the height centres the run: a
                          // top of 300, an offset of 1000 and a height of 400 scroll to 1100.
                          var rect = run.ElementStart.GetCharacterRect(LogicalDirection.Forward);
                          double posFromTop = rect.Top + _rtfRowView.VerticalOffset;
                          _rtfRowView.ScrollToVerticalOffset(posFromTop - _rtfRowView.ActualHeight / 2);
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
    /// <summary>
    /// Set by the double-click handler just before it opens a verse, and read by ShowBibleText and
    /// ScrollToverse.
    /// </summary>
    private bool _disableScrollingtoSelectedVerse = false;

    /// <summary>
    /// Queues the build at Background priority and returns at once; queued builds run in call
    /// order. A null argument only clears the document.
    /// </summary>
    public override void ShowBibleText(ViewDisplayArguments viewDisplayArgs)
    {
      Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
      {
        if (viewDisplayArgs == null)
        {
          _rtfRowView.Document.Blocks.Clear();
          return;
        }

        // The position is reset to the top unless the flag is set and the new chapter is the same
        // as the previous one. In that case the position is kept and the flag is left set, so
        // ScrollToverse consumes it and skips its scroll. Changing chapter clears the flag.
        if ((!_disableScrollingtoSelectedVerse) || (_viewDisplayArgs==null) ||
          (!_viewDisplayArgs.VerseNumber.IsTheSameChapter(viewDisplayArgs.VerseNumber)))
        {
          _disableScrollingtoSelectedVerse = false;
          _rtfRowView.ScrollToVerticalOffset(0);
        }

        _viewDisplayArgs = viewDisplayArgs;

        // The first translation supplies the book, the heading and the chapter number column, so
        // ChaptersInTranslations needs at least one entry.
        Collection<Chapter> currentChapters = viewDisplayArgs.ChaptersInTranslations;  //list of bible translations
        string currentChapterVerseSeparator = (string)SettingsBucket.DataBucket["ChapterVerseSeparator"];
        BibleBook currentBibleBook = currentChapters[0].BibleBook;
        currentBibleBook.Bible = currentChapters[0].BibleBook.Bible;

        if (!this.LineWrap)
          _rtfRowView.Document.PageWidth = LINENOWRAPWIDTH;
        else
          _rtfRowView.Document.PageWidth = Double.NaN;

        _rtfRowView.Document.Blocks.Clear();

        Paragraph paragraph = new Paragraph();
        paragraph.Margin = new Thickness(2, 2, 2, 10);

        // The heading is the book's full name followed by the chapter, for example "Genesis 3", in
        // the header font with the first translation's alternative font.
        Run headerRun = PrepareRun(currentBibleBook.FullName + " " + _viewDisplayArgs.VerseNumber.Chapter.ToString(), DisplayConfiguration.HeaderFont, currentBibleBook.Bible.AlternativeFontName);
        paragraph.Inlines.Add(headerRun);
        _rtfRowView.Document.Blocks.Add(paragraph);

        // The whole chapter goes into one table with one row group, which is the layout
        // ScrollToverse walks through.
        System.Windows.Documents.Table table = new System.Windows.Documents.Table();
        _rtfRowView.Document.Blocks.Add(table);

        GridLengthConverter gridLengthConverter = new GridLengthConverter();

        table.RowGroups.Add(new TableRowGroup());

        //Set: Numbers column
        float longToFixedNumberColWidthFactor = 3.1f;  //numbers longer than 2 characters

        // The number column is widened for chapters above 100. With a numbering font of 12, the
        // width is 37.2 px normally, 48 px above chapter 100 and 56.4 px for chapter 119; a
        // missing font size counts as 12.
        if (viewDisplayArgs.VerseNumber.Chapter.Value > 100)
        {
          if (viewDisplayArgs.VerseNumber.Chapter.Value == 119)
            longToFixedNumberColWidthFactor = 4.7f;
          else
            longToFixedNumberColWidthFactor = 4.0f;
        }

        table.Columns.Add(new TableColumn() { Name = "colNumbers", Width = new GridLength((DisplayConfiguration.NumberingFont.FontSize ?? 12) * longToFixedNumberColWidthFactor, GridUnitType.Pixel) });

        //Set column width: Translation
        table.Columns.Add(new TableColumn() { Name = "colTranslationName", Width = new GridLength((DisplayConfiguration.TranslationFont.FontSize ?? 12) * 3.4, GridUnitType.Pixel) });

        //Set column : chapter verses
        table.Columns.Add(new TableColumn() { Name = "colVerses" });

        // The number of verse rows is the largest verse count over all translations. Chapters with
        // null Verses (a translation without the book) are ignored here, as in the loop below.
        int versesCount = 0;
        foreach (var chapter in currentChapters)
        {
          if (chapter.Verses != null)
            if (versesCount < chapter.Verses.Count)
              versesCount = chapter.Verses.Count;
        }
        // Shared zero padding, so that the cells of each row line up with no gaps.
        var noBorder = new Thickness(0, 0, 0, 0);
        for (int verseNo = 0; verseNo < versesCount; verseNo++)
        {
          #region Verse row header
          // The header row has two empty cells, so its third cell sits in the verses column. That
          // third cell holds extraInfoParagraph, which receives the first translation's titles and
          // notes that come before the verse text.
          TableRow tableRowHeader = new TableRow();
          tableRowHeader.Cells.Add(new TableCell());
          tableRowHeader.Cells.Add(new TableCell());

          TableCell tableCell = new System.Windows.Documents.TableCell();
          tableCell.Padding = noBorder;
          Paragraph extraInfoParagraph = new Paragraph();
          tableCell.Blocks.Add(extraInfoParagraph);
          tableRowHeader.Cells.Add(tableCell);

          table.RowGroups[0].Rows.Add(tableRowHeader);
          #endregion

          // The count goes up before the skip below, so chapterNo == 1 always means the first
          // entry in the collection, even when that entry is skipped.
          int chapterNo = 0;
          foreach (var chapter in currentChapters)
          {
            chapterNo++;

            #region Numbering - verse- first chapter
            // A translation whose chapter has no BibleBook gets no row for this verse index.
            if (chapter.BibleBook == null)
              continue;

            TableRow tableRow = new TableRow();

            // Even verse indices (0, 2, 4...) shade all their translation rows in a translucent
            // light grey; the header rows stay unshaded.
            if ((verseNo % 2) == 0)
              tableRow.Background = new System.Windows.Media.SolidColorBrush(new System.Windows.Media.Color() { R = 245, G = 245, B = 245, A = 170 });

            table.RowGroups[0].Rows.Add(tableRow);

            string alternativeFontName;
            // Only the first translation's row shows the chapter:verse number, that of its verse
            // in this row (past its last verse, verseNo + 1). The other translations get an empty
            // first cell.
            if (chapterNo == 1)
            {
              Paragraph chapterNumberParagraph = new Paragraph();
              // The chapter number comes from the first translation, and the verse number from
              // that translation's verse at this index. Past its last verse, the number is verseNo
              // + 1. For example, chapter 3, verse 16 and separator ":" give "3:16".
              Run chapterNumberRun = PrepareRun(MakeNumbering(currentChapters[0].ChapterNumber, chapter.Verses.Count > verseNo ? chapter.Verses[verseNo].Location.Verse.Value : verseNo + 1, currentChapterVerseSeparator), DisplayConfiguration.NumberingFont, currentBibleBook.Bible.AlternativeFontName);
              chapterNumberParagraph.Inlines.Add(chapterNumberRun);

              tableCell = new System.Windows.Documents.TableCell();
              tableCell.Padding = noBorder;
              tableCell.Blocks.Add(chapterNumberParagraph);
              tableRow.Cells.Add(tableCell);

              // The tags are set only when the verse exists. Without a tag, double-click and
              // ScrollToverse ignore this number.
              if (chapter.Verses.Count > verseNo)
              {
                tableRow.Tag = chapter.Verses[verseNo];
                chapterNumberRun.Tag = chapter.Verses[verseNo];
                chapterNumberParagraph.Tag = chapter.Verses[verseNo];
                tableCell.Tag = chapter.Verses[verseNo];
              }
            }
            else
            {
              // An empty placeholder keeps the translation code in the second column.
              tableRow.Cells.Add(new TableCell());
            }
            // The verse text uses this translation's own alternative font. The translation code
            // and the header runs use the first translation's font.
            alternativeFontName = chapter.BibleBook.Bible.AlternativeFontName;
            #endregion

            #region Numbering - verse- column translation/ verse
            // A translation with fewer verses than versesCount gets a row holding only its number
            // cell for the extra indices.
            if (chapter.Verses.Count > verseNo)
            {
              //verse for chapter.BibleBook.Bible.Code
              Paragraph translationCodeParagraph = new Paragraph();
              // The run is tagged, so a right-click on the translation code still resolves to this
              // verse.
              Run translationCodeRun = PrepareRun(chapter.BibleBook.Bible.Code, DisplayConfiguration.TranslationFont, currentBibleBook.Bible.AlternativeFontName);
              translationCodeRun.Tag = chapter.Verses[verseNo];
              translationCodeParagraph.Inlines.Add(translationCodeRun);

              tableCell = new System.Windows.Documents.TableCell();
              tableCell.Padding = noBorder;
              tableCell.Blocks.Add(translationCodeParagraph);
              tableRow.Cells.Add(tableCell);

              Paragraph textForChapterVerseParagraph = new Paragraph();
              tableCell = new System.Windows.Documents.TableCell();
              tableCell.Padding = noBorder;
              tableRow.Cells.Add(tableCell);

              textForChapterVerseParagraph.Margin = new Thickness(0);

              textForChapterVerseParagraph.Padding = new Thickness(0);

              // The verse is selected when it lies inside any non-null range. Only its Quote,
              // JesusWords and default text runs then switch to SelectedVerseFont; titles and
              // notes keep their own fonts.
              bool isSelected = false;
              if (viewDisplayArgs.VersesToSelect != null)
              {
                foreach (var verseRange in viewDisplayArgs.VersesToSelect)
                {
                  if(verseRange!=null)
                  if (verseRange.IsVerseWithinRange(chapter.Verses[verseNo].Location))
                  {
                    isSelected = true;
                    break;
                  }
                }
              }

              bool titleApplied = false;
              foreach (var versePart in chapter.Verses[verseNo].TextParts)
              {
                // titleApplied becomes true at the first Text or Quote part and stays true. A
                // JesusWords part also forces it true. Title and ExtraInfo parts before any text go
                // into the header row's extraInfoParagraph. Parts after text split the verse cell
                // instead.
                titleApplied = !((titleApplied == false) && (versePart.TextType != TextPartType.Text) && (versePart.TextType != TextPartType.Quote)) || (versePart.TextType == TextPartType.JesusWords);
                // Example with the parts [MidTextTitle, Text, MidTextTitle, Text]: the first title
                // has titleApplied false and goes to the header row. The Text part sets it true,
                // so the second title splits the verse cell into text, title and a new text
                // paragraph.
                switch (versePart.TextType)
                {
                  case TextPartType.MidTextTitle:
                    // Titles are drawn only for the first translation; the other translations drop
                    // them.
                    if (chapterNo == 1)
                    {
                      if (titleApplied)
                      {
                        // The text so far goes into the cell before the title; the paragraph
                        // that follows is added after the parts.
                        tableCell.Blocks.Add(textForChapterVerseParagraph);  //finish paragraph

                        Paragraph midTitleParagraph = CreateMidTextTitleParagraph(versePart, alternativeFontName);
                        // The title gets half its font size as top and bottom margin, for example
                        // 6 and 6 at size 12.
                        midTitleParagraph.Margin = new Thickness(0, (DisplayConfiguration.MidTextTitleFont.FontSize ?? 12) / 2, 0, (DisplayConfiguration.MidTextTitleFont.FontSize ?? 12) / 2);
                        tableCell.Blocks.Add(midTitleParagraph);

                        textForChapterVerseParagraph = new Paragraph();
                        textForChapterVerseParagraph.Margin = new Thickness(0);
                        textForChapterVerseParagraph.Padding = new Thickness(0);
                      }
                      else
                      {
                        // The header paragraph gets a top margin equal to the title font size,
                        // which separates it from the previous verse. Each leading title sets the
                        // same value again.
                        extraInfoParagraph.Margin = new Thickness(0, DisplayConfiguration.MidTextTitleFont.FontSize ?? 12, 0, 0);
                        extraInfoParagraph.Inlines.Add(PrepareRun(versePart.Text, DisplayConfiguration.MidTextTitleFont, currentBibleBook.Bible.AlternativeFontName));
                      }
                    }
                    break;

                  case TextPartType.ExtraInfoText:
                    // Notes are drawn only for the first translation. When the verse has no text
                    // of its own, the note goes inline into the verse paragraph as a tagged run,
                    // so the row still resolves to the verse.
                    if (chapterNo == 1)
                    {
                      if (String.IsNullOrEmpty(chapter.Verses[verseNo].Text))
                      {
                        Run extraInfoRun = PrepareRun(versePart.Text, DisplayConfiguration.ExtraInfoFont, alternativeFontName);
                        extraInfoRun.Tag = chapter.Verses[verseNo];
                        textForChapterVerseParagraph.Inlines.Add(extraInfoRun);
                      }
                      else  // if verse is not empty
                      {
                        // Notes that follow text split the cell the same way a mid-text title
                        // does. Notes that come before any text go to the header row, untagged.
                        if (titleApplied)
                        {
                          tableCell.Blocks.Add(textForChapterVerseParagraph);

                          Paragraph extraInfoEntryParagraph = CreateExtraInfoParagraph(versePart, alternativeFontName);
                          tableCell.Blocks.Add(extraInfoEntryParagraph);

                          textForChapterVerseParagraph = new Paragraph();
                          textForChapterVerseParagraph.Margin = new Thickness(0);
                          textForChapterVerseParagraph.Padding = new Thickness(0);
                        }
                        else
                        {
                          extraInfoParagraph.Inlines.Add(PrepareRun(versePart.Text, DisplayConfiguration.ExtraInfoFont, currentBibleBook.Bible.AlternativeFontName));
                        }
                      }
                    }
                    break;
                  case TextPartType.Quote:
                    Run quoteRun;
                    // The Quote, JesusWords and default parts differ only in the font used when
                    // the verse is not selected. Every one of them is tagged with its VerseText.
                    if (isSelected) quoteRun = PrepareRun(versePart.Text, DisplayConfiguration.SelectedVerseFont, alternativeFontName);
                    else quoteRun = PrepareRun(versePart.Text, DisplayConfiguration.QuoteFont, alternativeFontName);
                    quoteRun.Tag = chapter.Verses[verseNo];
                    textForChapterVerseParagraph.Inlines.Add(quoteRun);
                    break;
                  case TextPartType.JesusWords:
                    Run jesusWordRun;
                    if (isSelected) jesusWordRun = PrepareRun(versePart.Text, DisplayConfiguration.SelectedVerseFont, alternativeFontName);
                    else jesusWordRun = PrepareRun(versePart.Text, DisplayConfiguration.JesusWordFont, alternativeFontName);
                    jesusWordRun.Tag = chapter.Verses[verseNo];
                    textForChapterVerseParagraph.Inlines.Add(jesusWordRun);
                    break;
                  // The default case covers Text parts and any part type not listed above.
                  default:
                    Run normalRun;
                    if (isSelected) normalRun = PrepareRun(versePart.Text, DisplayConfiguration.SelectedVerseFont, alternativeFontName);
                    else normalRun = PrepareRun(versePart.Text, DisplayConfiguration.TextFont, alternativeFontName);
                    normalRun.Tag = chapter.Verses[verseNo];
                    textForChapterVerseParagraph.Inlines.Add(normalRun);
                    break;
                }
              }
              // The last paragraph is added once, after all parts; a paragraph already in the cell
              // cannot be added again.
              tableCell.Blocks.Add(textForChapterVerseParagraph);

            #endregion
            }
          }
        }

        // This runs only after the whole table is built, so the link pass, the highlighting and
        // the scrolling all see the finished document.
        _rtfRowView.ApplyStrongsNumbersReferenceLinks();
        ApplyTextSelection(_rtfRowView, viewDisplayArgs.RegExTextSelection, viewDisplayArgs.RegExSelectionCaseSensitive);
        // The start of the first selected range takes priority. Otherwise the view scrolls only
        // when VerseNumber names a verse and not just a chapter.
        if ((viewDisplayArgs.VersesToSelect != null) && viewDisplayArgs.VersesToSelect.Count > 0)
        {
          ScrollToverse(viewDisplayArgs.VersesToSelect[0].VerseFrom);
        }
        else
        {
          if (viewDisplayArgs.VerseNumber.IsVerse())
            ScrollToverse(viewDisplayArgs.VerseNumber);
        }
      }));
    }

    /// <summary>
    /// Does nothing when the pattern is null or empty or when there is no control. The pattern is
    /// compiled on every call, is case-insensitive unless selCaseSensitive is set, and an invalid
    /// pattern throws from the Regex constructor. Each match found by FindNext gets its background
    /// painted with SelectionColour, until FindNext returns null.
    /// </summary>
    private void ApplyTextSelection(BibleRichTextBox control, string regExString, bool selCaseSensitive)
    {
      if (!String.IsNullOrEmpty(regExString) && control != null)
      {
        RegexOptions options = RegexOptions.Compiled;
        if (!selCaseSensitive)
        {
          options |= RegexOptions.IgnoreCase;
        }
        Regex searchedRegExExpression = new Regex(regExString, options);
        RtfFindAndReplaceManager finder = new RtfFindAndReplaceManager(control.Document);
        TextRange tr = finder.FindNext(searchedRegExExpression);
        while (tr != null)
        {
          // Apply selection
          tr.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(DisplayConfiguration.SelectionColour));
          tr = finder.FindNext(searchedRegExExpression);
        }
      }
    }

    /// <summary>
    /// Works only on the leading run of MidTextTitle and ExtraInfoText parts in a verse, and stops at the
    /// first part of any other type. Notes are added only when the verse has text.
    /// </summary>
    private void ShowPreliminaryInformationText(Source.BibleData.TextPartType[] specialTextTypes, VerseText verse, TableCell tableCell, BibleInfo currentBibleInfo)
    {
      if (verse != null)
      {
        for (int versePartIndex = 0; versePartIndex < verse.TextParts.Count; versePartIndex++)
        {
          // A type that is listed in specialTextTypes but is neither ExtraInfoText nor
          // MidTextTitle produces no output, yet the loop goes on past it.
          if (specialTextTypes.Contains(verse.TextParts[versePartIndex].TextType))
          {
            if (verse.TextParts[versePartIndex].TextType == TextPartType.ExtraInfoText)
            {
              if (!String.IsNullOrEmpty(verse.Text))  //display extra information only when text exists
              {
                Paragraph extraInfoParagraph = CreateExtraInfoParagraph(verse.TextParts[versePartIndex], currentBibleInfo.AlternativeFontName);
                tableCell.Blocks.Add(extraInfoParagraph);
              }
            }

            if (verse.TextParts[versePartIndex].TextType == TextPartType.MidTextTitle)
            {
              Paragraph titleParagraph = CreateMidTextTitleParagraph(verse.TextParts[versePartIndex], currentBibleInfo.AlternativeFontName);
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

    /// <summary>
    /// The bottom padding is half the note font size, using integer division on the truncated size,
    /// so 15 gives 7 and 13.5 gives 6. It is 7 when no size is set. The leading tab indents the
    /// note within the cell.
    /// </summary>
    private Paragraph CreateExtraInfoParagraph(TextPart versePart, string alternativeFontName)
    {
      int extraInfoBorder = 7;
      if (DisplayConfiguration.ExtraInfoFont.FontSize.HasValue)
      {
        extraInfoBorder = (int)DisplayConfiguration.ExtraInfoFont.FontSize.Value / 2;
      }

      Paragraph extraInfoParagraph = new Paragraph();
      extraInfoParagraph.Padding = new Thickness(0, 0, 0, extraInfoBorder);
      extraInfoParagraph.Margin = new Thickness(0);

      Run extraEntryRun = PrepareRun("\t" + versePart.Text, DisplayConfiguration.ExtraInfoFont, alternativeFontName);
      extraInfoParagraph.Inlines.Add(extraEntryRun);
      return extraInfoParagraph;
    }

    /// <summary>
    /// Uses the same padding rule as CreateExtraInfoParagraph, based on the title font and without
    /// the tab.
    /// </summary>
    private Paragraph CreateMidTextTitleParagraph(TextPart versePart, string alternativeFontName)
    {
      int midTitleBorder = 7;
      if (DisplayConfiguration.MidTextTitleFont.FontSize.HasValue)
      {
        midTitleBorder = (int)DisplayConfiguration.MidTextTitleFont.FontSize.Value / 2;
      }

      Paragraph titleParagraph = new Paragraph();
      titleParagraph.Padding = new Thickness(0, 0, 0, midTitleBorder);
      titleParagraph.Margin = new Thickness(0);

      Run titleRun = PrepareRun(versePart.Text, DisplayConfiguration.MidTextTitleFont, alternativeFontName);
      titleParagraph.Inlines.Add(titleRun);
      return titleParagraph;
    }

    /// <summary>
    /// A non-empty alternative font name wins over fontDef.FontName. The name from fontDef is used
    /// only when the alternative is empty or when constructing the alternative family throws. A
    /// null fontDef is accepted, and the colours, size, weight and style are set only when fontDef
    /// has them; otherwise the run inherits them from the document.
    /// </summary>
    private Run PrepareRun(string text, ExFont fontDef, string alternativeFontName)
    {
      Run run = new Run(text);
      if (!String.IsNullOrEmpty(alternativeFontName))
      {
        try
        {
          run.FontFamily = new FontFamily(alternativeFontName);
        }
        catch
        {
          if ((fontDef != null) && !String.IsNullOrEmpty(fontDef.FontName))
          {
            run.FontFamily = new FontFamily(fontDef.FontName);
          }
        }
      }
      else
      {
        if ((fontDef != null) && !String.IsNullOrEmpty(fontDef.FontName))
        {
          run.FontFamily = new FontFamily(fontDef.FontName);
        }
      }

      if(fontDef !=null) if (fontDef.BacgroundColour.HasValue)
        run.Background = new SolidColorBrush(fontDef.BacgroundColour.Value);
      if (fontDef !=null) if (fontDef.FontColour.HasValue)
        run.Foreground = new SolidColorBrush(fontDef.FontColour.Value);
      if (fontDef != null) if (fontDef.FontSize.HasValue)
        run.FontSize = fontDef.FontSize.Value;
      if (fontDef != null) if (fontDef.FontWeightValue.HasValue)
        run.FontWeight = fontDef.FontWeightValue.Value;
      if (fontDef != null) if (fontDef.FontStyle.HasValue)
        run.FontStyle = fontDef.FontStyle.Value;

      return run;
    }

    /// <summary>
    /// Joins the chapter, separator and verse with nothing in between. A null separator formats as
    /// empty, so 3 and 16 give "316".
    /// </summary>
    private string MakeNumbering(int chapter,int verse, string separator)
    {
      return string.Format("{0}{1}{2}", chapter
              , separator
              , verse
              );
    }


    /// <summary>
    /// Any selection shorter than 100 characters, including an empty one, is first opened as a
    /// BibleEntry document, with the selected text as both title and content.
    /// </summary>
    private void _rtfRowView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (_rtfRowView.Selection.Text.Length < 100)
      {
        MessengerOpenDocument.Open(this,new OpenDocumentEventArgs(_rtfRowView.Selection.Text
          , ModuleName, DocumentType.BibleEntry, _rtfRowView.Selection.Text
          , this.ModuleImage, null, false));
      }

      if (_rtfRowView.Selection.Start != null)
      {
        // A selection of digits and colons only is treated as a verse number. Its run's VerseText
        // tag gives the location to open as a Bible document with a one-verse range.
        if (_numberChackinRegEx.IsMatch(_rtfRowView.Selection.Text))
        {
          var run = _rtfRowView.Selection.Start.Parent as Run;
          if (run != null)
            if (run.Tag != null)
            {
              var verseText = run.Tag as VerseText;
              if (verseText != null)
              {
                // The flag is set before opening, so the next display of the same chapter keeps
                // its scroll position and skips the scroll to the selected verse.
                _disableScrollingtoSelectedVerse = true;
                MessengerOpenDocument.Open(this, new OpenBibleDocumentEventArgs(verseText.Location
                , ModuleName, DocumentType.Bible, verseText.Location.ToString(true), ModuleImage, null, new VerseRangeCollection() { new VerseRange(verseText.Location) }));
              }
            }
        }
      }
    }

    private void _rtfRowView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      // Keeps the first three menu items and removes the extension items added the last time the
      // menu opened.
      while (_rtfRowView.ContextMenu.Items.Count > 3)
      {
        _rtfRowView.ContextMenu.Items.RemoveAt(_rtfRowView.ContextMenu.Items.Count - 1);
      }
      string simpleText = null;
      string simpleSelectedText = null;
      string simpleSelectedTextLanguage = String.Empty;
      BibleInfo simpleSelectedBible = null;
      VerseRange verseRange = null;
      DocumentType documentType = DocumentType.Bible;

      TextSelection selection = _rtfRowView.Selection;
      if (_rtfRowView.CaretPosition.Parent != null)
      {
        // With no selection, the run at the caret decides the verse. With a selection, the start
        // and end elements decide it, so the range can cover several verses.
        TextElement startTextElement = _rtfRowView.CaretPosition.Parent as Run; //default for context menu parent

        TextElement endTextElement = null;
        if (!String.IsNullOrEmpty(selection.Text))
        {
          startTextElement = selection.Start.Parent as TextElement;
          endTextElement = selection.End.Parent as TextElement;
        }
        if (startTextElement != null)
        {
          // Only the start element supplies the Bible, the language and the selected text; these
          // are set only when the verse has a Bible.
          var verseText = startTextElement.Tag as VerseText;
          if (verseText != null)
          {
            verseRange = new VerseRange(verseText.Location);
            documentType = DocumentType.Bible;
            if (verseText.Bible != null)
            {
              simpleSelectedTextLanguage = verseText.Bible.Language;
              simpleSelectedBible = verseText.Bible;
              simpleSelectedText = selection.Text;
            }
          }
        }
        // When only the end element is tagged, the range starts and ends at that verse and the
        // language stays empty.
        if (endTextElement != null)
        {
          var verseText = endTextElement.Tag as VerseText;
          if (verseText != null)
          {
            if (verseRange != null)
              verseRange.VerseTo = verseText.Location;
            else
              verseRange = new VerseRange(verseText.Location);
          }
        }
      }
      if (verseRange == null)
      {
        if (!String.IsNullOrEmpty(selection.Text))
        {
          documentType = DocumentType.EditorPad;
          simpleSelectedText = selection.Text;
        }
      }
      else
      {
        simpleText = verseRange.ToString(false);
      }
      // Extension commands are requested only when a verse range was found.
      if (verseRange != null)
      {
        // When the range formats as empty, the book name and chapter of the displayed chapter are
        // used instead.
        if (String.IsNullOrEmpty(simpleText))
        {
          simpleText = _viewDisplayArgs.ChaptersInTranslations[0].BibleBook.FullName + " " + _viewDisplayArgs.VerseNumber.Chapter.ToString();
        }
        var extentCommandArgs = new ExtendCommandEventArgs(
          verseRange
          , simpleText
          , simpleSelectedText
          , documentType
          , simpleSelectedTextLanguage
          , simpleSelectedBible
          , CommandToExtendType.ContextMenu);
        // The receivers fill ExtensionCommands. Each group is appended after its own separator, in
        // the order received.
        MessengerExtendCommand.SendExtendCommand("InterlinearView", extentCommandArgs);
        if (extentCommandArgs.ExtensionCommands != null)
        {
          foreach (var itemGroup in extentCommandArgs.ExtensionCommands)
          {
            System.Windows.Controls.Separator separator = new Separator();  //separator before buttons
            _rtfRowView.ContextMenu.Items.Add(separator);

            foreach (var itemContainer in itemGroup)
            {
              _rtfRowView.ContextMenu.Items.Add(itemContainer);
            }
          }
        }
      }
    }

    #region ISupportedCommonCommands Members

    private Collection<SupportedCommand> _commonCommands;
    /// <summary>
    /// Built once on the first get. All three commands share QueryEnableCommmand, and Save and Save
    /// as share SaveCallbackFunction.
    /// </summary>
    public Collection<SupportedCommand> CommonCommands
    {
      get
      {
        if (_commonCommands == null)
        {
          _commonCommands = new Collection<SupportedCommand>();

          SupportedCommand command = new SupportedCommand();
          command.SupportedCommandType = CommandType.Save;
          command.QueryEnableCommmand = new SupportedCommand.EnableCommandDelegate(QueryEnableCommmand);
          command.ExecuteCommand = new SupportedCommand.ExecuteCommandDelegate(SaveCallbackFunction);
          _commonCommands.Add(command);

          command = new SupportedCommand();
          command.SupportedCommandType = CommandType.SaveAs;
          command.QueryEnableCommmand = new SupportedCommand.EnableCommandDelegate(QueryEnableCommmand);
          // Save as answers with the same RTF response as Save.
          command.ExecuteCommand = new SupportedCommand.ExecuteCommandDelegate(SaveCallbackFunction);
          _commonCommands.Add(command);

          command = new SupportedCommand();
          command.SupportedCommandType = CommandType.Print;
          command.QueryEnableCommmand = new SupportedCommand.EnableCommandDelegate(QueryEnableCommmand);
          command.ExecuteCommand = new SupportedCommand.ExecuteCommandDelegate(PrintCallbackFunction);
          _commonCommands.Add(command);
        }
        return _commonCommands;
      }
    }

    private ExecuteCommandResponse SaveCallbackFunction()
    {
      // The file name comes from the current verse number, for example "<reference>.rtf". This
      // needs _viewDisplayArgs, which is set only after a non-null display.
      return new ExecuteCommandResponse(true, _rtfRowView, ContentType.RtfControl, _viewDisplayArgs.VerseNumber.ToString(true) + ".rtf");
    }

    private ExecuteCommandResponse PrintCallbackFunction()
    {
      // The print title is the control's FileName when it is set, and otherwise the current verse
      // reference.
      return new ExecuteCommandResponse(true, _rtfRowView, ContentType.RtfControl, String.IsNullOrEmpty(_rtfRowView.FileName) ? _viewDisplayArgs.VerseNumber.ToString(true) : _rtfRowView.FileName);
    }

    /// <summary>
    /// All three commands are enabled only while the text box is enabled and a chapter has been shown.
    /// Any other command type is reported as unsupported.
    /// </summary>
    private bool QueryEnableCommmand(CommandType type)
    {
      if(_rtfRowView != null)
        switch (type)
        {
          case CommandType.Save:
          case CommandType.SaveAs:
          case CommandType.Print:
            return _rtfRowView.IsEnabled && _viewDisplayArgs != null && _viewDisplayArgs.VerseNumber != null;
          default:
            return false;
        }
      return false;
    }
    #endregion
  }
}
