/*
 * Settings page that lets the user pick a font for each kind of book text and previews the choices
 * on a sample chapter. It keeps two configurations: the committed one and a deep-copied working
 * copy. The font buttons edit only the working copy, and ShowPreview always draws from it. Apply
 * and Accept copy the working copy into the committed one and raise DisplayConfigurationChanged,
 * while Cancel drops the working copy by copying the committed one back. The preview reloads its
 * sample XML file on every redraw: when the page becomes visible, after each font dialog and after
 * each save.
 */
using Bible.Common;
using Bible.Module.Common;
using Bible.Module.Common.Plugin.Configuration;
using Component.BookView.Configuration;
using Component.BookView.Objects;
using Component.BookView.ViewPlugin;
using Source.BookData;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Bible.Controls;
using System.ComponentModel;

namespace Component.BookView.Controls
{
    /// <summary>
    /// Interaction logic for BookViewConfig.xaml
    /// </summary>
    public partial class BookViewConfig : UserControl, IConfigurationPage
    {
        /// <summary>
        /// Raised by SaveConfiguration with the newly committed deep copy, so subscribers get a
        /// separate instance from the working copy this page keeps editing.
        /// </summary>
        internal event DisplayConfigurationChangedEventHandler DisplayConfigurationChanged;
        /// <summary>
        /// Committed configuration, replaced by a deep copy of the working copy on every save and
        /// used by ConfigurationCancelled as the source to restore from.
        /// </summary>
        private DisplayConfiguration _displayConfiguration;
        /// <summary>
        /// Working copy edited by the font dialogs and drawn by the preview; it stays null until
        /// the configuration-taking constructor runs, and while it is null ShowPreview does
        /// nothing.
        /// </summary>
        private DisplayConfiguration _tempDisplayConfiguration;
        public string ConfigurationTitle
        {
            get
            {
                return Properties.Resources.ViewConfigurationTitle;
            }
        }

        public string ShortcutButtonName
        {
            get
            {
                return Properties.Resources.ViewConfigurationShortcutButtonName;
            }
        }

        public string HelpInformation
        {
            get
            {
                return Properties.Resources.ViewConfigurationHelpInformation;
            }
        }

        public System.Windows.Media.ImageSource HelpImage
        {
            get
            {
                return CommonFunctions.GetImage(Properties.Resources.BookView32);
            }
        }

        /// <summary>
        /// The setter stores the committed value and redraws, but ShowPreview renders the working
        /// copy rather than this value. The working copy is rebuilt from the committed one only by
        /// the constructor and ConfigurationCancelled.
        /// </summary>
        public DisplayConfiguration DisplayConfiguration
        {
            get
            {
                return _displayConfiguration;
            }
            set
            {
                _displayConfiguration = value;

                ShowPreview();
            }
        }
        /// <summary>
        /// Matches one double-quoted literal that may contain backslash escapes, so the escaped
        /// quotes inside a literal do not end the match and the whole quoted text is one match;
        /// compiled once and shared by all instances.
        /// </summary>
        private static Regex _commentMatchingRegEx = new Regex(@"""[^""\\]*(?:\\.[^""\\]*)*""", RegexOptions.Compiled);
        public BookViewConfig()
        {
            InitializeComponent();
            // Rebuilds the preview each time the page is shown again.
            IsVisibleChanged += BookViewConfig_IsVisibleChanged;
        }

        private void BookViewConfig_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reacts only to IsVisible turning true; hiding the page leaves the preview as it is.
            if (e.Property.Name.Equals("IsVisible"))
            {
                if ((bool)e.NewValue)
                {
                    ShowPreview();
                }
            }
        }

        public BookViewConfig(DisplayConfiguration displayConfiguration)
            : this()
        {
            // The setter's ShowPreview returns early here because the working copy is still null.
            // The copy is made on the next line, so the first real drawing waits until the page
            // becomes visible or a font changes.
            this.DisplayConfiguration = displayConfiguration;
            // A deep copy, so dialog edits never reach the configuration object the caller passed
            // in.
            this._tempDisplayConfiguration = displayConfiguration.DeepCopy();
        }

        /// <summary>
        /// Called when the user cancels; unsaved font edits are lost, and the next redraw shows the
        /// committed fonts again.
        /// </summary>
        public void ConfigurationCancelled()
        {
            // Edits not applied are dropped: the page starts again from the committed configuration.
            _tempDisplayConfiguration = _displayConfiguration.DeepCopy();
        }

        /// <summary>
        /// Same steps as ConfigurationApply: commit the working copy, raise the change event, then
        /// redraw.
        /// </summary>
        public void ConfigurationAccept()
        {
            SaveConfiguration();
            this.ShowPreview();
        }

        public void ConfigurationApply()
        {
            SaveConfiguration();
            this.ShowPreview();
        }

        /// <summary>
        /// Order matters: the committed copy is made before the event is raised, so handlers
        /// receive the new value and not the old one.
        /// </summary>
        private void SaveConfiguration()
        {
            // A copy of the working copy is committed, so later edits on this page stay on the page
            // until they are applied.
            _displayConfiguration = _tempDisplayConfiguration.DeepCopy();
            // With no subscribers the commit still happens; only the notification is skipped.
            if (DisplayConfigurationChanged != null)
            {
                DisplayConfigurationChanged(this, new DisplayConfigurationChangedEventArgs(_displayConfiguration));
            }
        }

        /// <summary>
        /// Rebuilds the preview from scratch. It clears the document, finds a sample file, and
        /// turns each Text element under the root's Chapter element into one paragraph styled with
        /// the working-copy font for that text type.
        /// </summary>
        public void ShowPreview()
        {
            if (_tempDisplayConfiguration == null)
            {
                return;
            }
            // Cleared before the file lookup, so the preview is left empty when no sample file
            // exists.
            _rtfPreview.Document.Blocks.Clear();

            // Tries a culture-specific sample first; for example, a German UI culture has the
            // two-letter name de and gives BookViewExamplede.xml in the application root folder.
            string fileName = System.IO.Path.Combine(CommonFunctions.GetApplicationRootFolder(), string.Format("BookViewExample{0}.xml", System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName));
            if (!File.Exists(fileName))
            {
                fileName = System.IO.Path.Combine(CommonFunctions.GetApplicationRootFolder(), "BookViewExample.xml");
            }
            // Neither the localized nor the neutral sample exists, so there is nothing to draw.
            if (!File.Exists(fileName))
            {
                return;
            }
            // The sample must parse, its root must contain a Chapter element, and each Text
            // element needs a type attribute. A failed load, a missing element or attribute, or a
            // type that is not a BookTextType member name makes this method throw.
            System.Xml.Linq.XElement example = System.Xml.Linq.XElement.Load(fileName);
            var chapter = example.Element("Chapter");
            var texts = chapter.Elements("Text");
            foreach (var text in texts)
            {
                bool isSelected = false;
                string textType = text.Attribute("type").Value;
                // Enum.Parse matches member names case-sensitively; for example, type ChapterTitle
                // selects ChapterTitleFont.
                BookTextType bookTextType = (BookTextType)Enum.Parse(typeof(BookTextType), textType);
                Paragraph p = new Paragraph();
                // A top margin of 12 spaces the sample paragraphs apart, while the other sides
                // stay at 1 and the padding at zero.
                p.Margin = new Thickness(1, 12, 1, 1);
                p.Padding = new Thickness(0);
                switch (bookTextType)
                {
                    case BookTextType.ChapterFooter:
                        p.Inlines.Add(PrepareRun(text.Value, _tempDisplayConfiguration.ChapterFooterFont));
                        break;
                    case BookTextType.ChapterHeader:
                        p.Inlines.Add(PrepareRun(text.Value, _tempDisplayConfiguration.ChapterHeaderFont));
                        break;
                    case BookTextType.ChapterTitle:
                        p.Inlines.Add(PrepareRun(text.Value, _tempDisplayConfiguration.ChapterTitleFont));
                        break;
                    case BookTextType.InfoText:
                        p.Inlines.Add(PrepareRun(text.Value, _tempDisplayConfiguration.ChapterInfoTextFont));
                        break;
                    case BookTextType.ParagraphTitleLevel1:
                        p.Inlines.Add(PrepareRun(text.Value, _tempDisplayConfiguration.ParagraphTitleLevel1Font));
                        break;
                    case BookTextType.ParagraphTitleLevel2:
                        p.Inlines.Add(PrepareRun(text.Value, _tempDisplayConfiguration.ParagraphTitleLevel2Font));
                        break;
                    // Any other text type is drawn as body text with a trailing space appended to
                    // its value.
                    default:
                        if (isSelected)
                        {
                            p.Inlines.Add(PrepareRun(text.Value + " ", _tempDisplayConfiguration.SelectedTextFont));
                        }
                        else
                        {
                            p.Inlines.Add(PrepareRun(text.Value + " ", _tempDisplayConfiguration.StandardTextFont));
                        }
                        break;
                }
                if (p != null)
                {
                    this._rtfPreview.Document.Blocks.Add(p);
                }
            }
        }

        /// <summary>
        /// Counts the newline characters whose index is below end. For example, with the text a,
        /// newline, b, newline, c and end 3, the newlines sit at indexes 1 and 3, so only the first
        /// counts and the result is 1.
        /// </summary>
        private int FindNumberOfNewLinesBefore(String text, int end)
        {
            int numberOfNewLines = 0;
            int nextNewLaine = text.IndexOf('\n');
            while (nextNewLaine != -1 && nextNewLaine < end)
            {
                nextNewLaine = text.IndexOf('\n', nextNewLaine + 1);
                numberOfNewLines++;
            }
            return numberOfNewLines;
        }

        /// <summary>
        /// Walks forward one symbol at a time from start and counts only positions whose preceding
        /// symbol is text, or nothing at the very start of the content, so element tags are not
        /// counted. With x of 0 it returns start unchanged. If the end of the content comes first,
        /// it returns the last reachable position instead of null.
        /// </summary>
        public TextPointer GoToPoint(TextPointer start, int x)
        {
            TextPointer t = start;
            for (int i = 0; i < x; t = t.GetPositionAtOffset(1, LogicalDirection.Forward))
            {
                if (t.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.Text
                || t.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.None)
                {
                    i++;
                }
                if (t.GetPositionAtOffset(1, LogicalDirection.Forward) == null)
                {
                    return t;
                }
            }
            return t;
        }

        /// <summary>
        /// Builds a run that overrides only the font properties the definition actually sets;
        /// anything left unset is inherited from the paragraph and document, and a null definition
        /// gives a plain run.
        /// </summary>
        private Run PrepareRun(String text, ExFont fontDef)
        {
            Run run = new Run(text);

            if (fontDef != null && !string.IsNullOrEmpty(fontDef.FontName)) run.FontFamily = new FontFamily(fontDef.FontName);
            if (fontDef != null && fontDef.FontColour.HasValue) run.Foreground = new SolidColorBrush((Color)fontDef.FontColour);
            // Background colour is applied when present even though the font dialog never writes
            // it, so a value set elsewhere in the configuration still shows in the preview.
            if (fontDef != null && fontDef.BacgroundColour.HasValue) run.Background = new SolidColorBrush((Color)fontDef.BacgroundColour);
            if (fontDef != null && fontDef.FontSize.HasValue) run.FontSize = (double)fontDef.FontSize;
            if (fontDef != null && fontDef.FontWeightValue.HasValue) run.FontWeight = (FontWeight)fontDef.FontWeightValue;
            if (fontDef != null && fontDef.FontStyle.HasValue) run.FontStyle = (FontStyle)fontDef.FontStyle;

            return run;
        }
        /// <summary>
        /// Formats a reference label followed by two spaces; for example, chapter 3, verse 16 and
        /// separator colon give 3:16 and two spaces.
        /// </summary>
        private String MakeNumbering(int chapter, int verse, String separator)
        {
            return string.Format("{0}{1}{2}  ", chapter, separator, verse);
        }

        /// <summary>
        /// Shared click handler for all font buttons. It opens a font dialog prefilled from the
        /// matching working-copy font and, on OK, writes the choice back into that font, then
        /// redraws.
        /// </summary>
        private void ChangeFont_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            // Dispatches on the button's XAML name; nameof ties each case to a generated field
            // name. A name that matches no case changes nothing, but the preview is still redrawn.
            switch (button.Name)
            {
                case nameof(ButtonParagraphText):
                    var paragraphTextDialog = SetValuesForFontDialog(_tempDisplayConfiguration.StandardTextFont);
                    if (paragraphTextDialog.ShowDialog() == true)
                    {
                        // The font object is created only after OK, so cancelling the dialog
                        // leaves an unset font unset and its text keeps the inherited look.
                        if (_tempDisplayConfiguration.StandardTextFont == null) _tempDisplayConfiguration.StandardTextFont = new ExFont();
                        GetFontDialogValues(_tempDisplayConfiguration.StandardTextFont, paragraphTextDialog);
                    }
                    break;
                case nameof(ButtonInfoText):
                    var infoTextDialog = SetValuesForFontDialog(_tempDisplayConfiguration.ChapterInfoTextFont);
                    if (infoTextDialog.ShowDialog() == true)
                    {
                        if (_tempDisplayConfiguration.ChapterInfoTextFont == null) _tempDisplayConfiguration.ChapterInfoTextFont = new ExFont();
                        GetFontDialogValues(_tempDisplayConfiguration.ChapterInfoTextFont, infoTextDialog);
                    }
                    break;
                case nameof(ButtonChapterTitle):
                    var chapterTitleDialog = SetValuesForFontDialog(_tempDisplayConfiguration.ChapterTitleFont);
                    if (chapterTitleDialog.ShowDialog() == true)
                    {
                        if (_tempDisplayConfiguration.ChapterTitleFont == null) _tempDisplayConfiguration.ChapterTitleFont = new ExFont();
                        GetFontDialogValues(_tempDisplayConfiguration.ChapterTitleFont, chapterTitleDialog);
                    }
                    break;
                case nameof(ButtonChapterHeader):
                    var chapterHeaderDialog = SetValuesForFontDialog(_tempDisplayConfiguration.ChapterHeaderFont);
                    if (chapterHeaderDialog.ShowDialog() == true)
                    {
                        if (_tempDisplayConfiguration.ChapterHeaderFont == null) _tempDisplayConfiguration.ChapterHeaderFont = new ExFont();
                        GetFontDialogValues(_tempDisplayConfiguration.ChapterHeaderFont, chapterHeaderDialog);
                    }
                    break;
                case nameof(ButtonChapterFooter):
                    var chapterFooterDialog = SetValuesForFontDialog(_tempDisplayConfiguration.ChapterFooterFont);
                    if (chapterFooterDialog.ShowDialog() == true)
                    {
                        if (_tempDisplayConfiguration.ChapterFooterFont == null) _tempDisplayConfiguration.ChapterFooterFont = new ExFont();
                        GetFontDialogValues(_tempDisplayConfiguration.ChapterFooterFont, chapterFooterDialog);
                    }
                    break;
                case nameof(ButtonSelectionFont):
                    var selectionFontDialog = SetValuesForFontDialog(_tempDisplayConfiguration.SelectedTextFont);
                    if (selectionFontDialog.ShowDialog() == true)
                    {
                        if (_tempDisplayConfiguration.SelectedTextFont == null) _tempDisplayConfiguration.SelectedTextFont = new ExFont();
                        GetFontDialogValues(_tempDisplayConfiguration.SelectedTextFont, selectionFontDialog);
                    }
                    break;
                case nameof(ButtonParagraphTitleLevel2):
                    var paragraphTitleLevel2Dialog = SetValuesForFontDialog(_tempDisplayConfiguration.ParagraphTitleLevel2Font);
                    if (paragraphTitleLevel2Dialog.ShowDialog() == true)
                    {
                        if (_tempDisplayConfiguration.ParagraphTitleLevel2Font == null) _tempDisplayConfiguration.ParagraphTitleLevel2Font = new ExFont();
                        GetFontDialogValues(_tempDisplayConfiguration.ParagraphTitleLevel2Font, paragraphTitleLevel2Dialog);
                    }
                    break;
                case nameof(ButtonParagraphTitleLevel1):
                    var paragraphTitleLevel1Dialog = SetValuesForFontDialog(_tempDisplayConfiguration.ParagraphTitleLevel1Font);
                    if (paragraphTitleLevel1Dialog.ShowDialog() == true)
                    {
                        if (_tempDisplayConfiguration.ParagraphTitleLevel1Font == null) _tempDisplayConfiguration.ParagraphTitleLevel1Font = new ExFont();
                        GetFontDialogValues(_tempDisplayConfiguration.ParagraphTitleLevel1Font, paragraphTitleLevel1Dialog);
                    }
                    break;
                // The quote font is edited here like the others, but the preview has no case that
                // draws it.
                case nameof(ButtonQuotedText):
                    var quotedTextDialog = SetValuesForFontDialog(_tempDisplayConfiguration.QuoteFont);
                    if (quotedTextDialog.ShowDialog() == true)
                    {
                        if (_tempDisplayConfiguration.QuoteFont == null) _tempDisplayConfiguration.QuoteFont = new ExFont();
                        GetFontDialogValues(_tempDisplayConfiguration.QuoteFont, quotedTextDialog);
                    }
                    break;
            }
            // Redraws after every click, whether the dialog was confirmed or cancelled.
            ShowPreview();
        }

        /// <summary>
        /// Overwrites size, family name, weight, colour and style with the dialog's current
        /// selection; the background colour is not touched and keeps its previous value.
        /// </summary>
        private void GetFontDialogValues(ExFont exFont, Bible.Controls.FontDialog.FontChooser fontDialog)
        {
            exFont.FontSize = fontDialog.SelectedFontSize;
            exFont.FontName = fontDialog.SelectedFontFamily.Source;
            exFont.FontWeightValue = fontDialog.SelectedFontWeight;
            exFont.FontColour = fontDialog.SelectedColor;
            exFont.FontStyle = fontDialog.SelectedFontStyle;
        }

        /// <summary>
        /// Creates a font dialog and copies into it only the values the font actually has, so unset
        /// values and a null font leave the dialog's own defaults in place.
        /// </summary>
        private Bible.Controls.FontDialog.FontChooser SetValuesForFontDialog(ExFont exFont)
        {
            var fontDialog = new Bible.Controls.FontDialog.FontChooser();
            // Owner is the window that hosts this page, so the dialog belongs to that window and
            // stays in front of it.
            fontDialog.Owner = Window.GetWindow(this);
            if (exFont != null)
            {
                if (exFont.FontSize.HasValue)
                {
                    fontDialog.SelectedFontSize = exFont.FontSize.Value;
                }
                if (!string.IsNullOrEmpty(exFont.FontName))
                {
                    fontDialog.SelectedFontFamily = new FontFamily(exFont.FontName);
                }
                if (exFont.FontWeightValue.HasValue)
                {
                    fontDialog.SelectedFontWeight = exFont.FontWeightValue.Value;
                }
                if (exFont.FontColour.HasValue)
                {
                    fontDialog.SelectedColor = exFont.FontColour.Value;
                }
                if (exFont.FontStyle.HasValue)
                {
                    fontDialog.SelectedFontStyle = exFont.FontStyle.Value;
                }
            }
            return fontDialog;
        }
    }
}
