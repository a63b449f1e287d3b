/*
 * Edits the Bible view fonts and the found-word colour on a deep copy of the committed
 * DisplayConfiguration, and draws that copy into a preview. Each assignment to
 * DisplayConfiguration stores the committed object, makes a fresh working copy and redraws; this
 * is how Cancel drops edits, and how Apply or Accept starts over after committing. The font
 * buttons change the working copy in place through a FontChooser. SaveConfiguration makes the
 * working copy the committed object and hands it to DisplayConfigurationChanged, and the page
 * never modifies the committed object itself.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;
using Bible.Common;
using Bible.Controls.FontDialog;
using Bible.Controls.RTFtools;
using Bible.Module.Common;
using Bible.Module.Common.Plugin.Configuration;
using Component.BibleView.Configuration;
using Source.BibleData;

namespace Component.BibleView.Controls
{
    /// <summary>
    /// Configuration page of the Bible views: a font for each kind of text and the colour of the
    /// found words, with a preview.
    /// </summary>
    public partial class BibleViewConfig : UserControl, IConfigurationPage
    {
        /// <summary>
        /// Raised only by SaveConfiguration, with the object that has just become committed; from
        /// then on the page edits a new copy, not that object.
        /// </summary>
        internal event DisplayConfigurationChangedEventHandler DisplayConfigurationChanged;
        private DisplayConfiguration _displayConfiguration;
        /// <summary>
        /// Working copy edited by the buttons and shown in the preview; it replaces
        /// _displayConfiguration on Apply or Accept.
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

        public ImageSource HelpImage
        {
            get
            {
                return CommonFunctions.GetImage(Properties.Resources.BookView32);
            }
        }

        public DisplayConfiguration DisplayConfiguration
        {
            get
            {
                return _displayConfiguration;
            }
            set
            {
                _displayConfiguration = value;
                // DeepCopy runs on value, so a null configuration throws here; the old working
                // copy and any unapplied edits are dropped.
                _tempDisplayConfiguration = value.DeepCopy();
                ShowPreview();
            }
        }

        public BibleViewConfig(DisplayConfiguration displayConfiguration)
        {
            InitializeComponent();
            // The given object becomes the committed configuration without being copied; only its
            // deep copy is ever edited.
            this.DisplayConfiguration = displayConfiguration;
        }

        public void ConfigurationCancelled()
        {
            // Edits not applied are dropped.
            this.DisplayConfiguration = _displayConfiguration;
        }

        public void ConfigurationAccept()
        {
            SaveConfiguration();
        }

        public void ConfigurationApply()
        {
            SaveConfiguration();
        }

        private void SaveConfiguration()
        {
            // Example: after TextFont is edited, the edited working copy becomes committed and the
            // setter builds copy two from it; subscribers receive the edited object, while the
            // buttons now change copy two.
            DisplayConfiguration committed = _tempDisplayConfiguration;
            // Later edits go to a new working copy, so they reach the views only when applied.
            this.DisplayConfiguration = committed;
            if (DisplayConfigurationChanged != null)
            {
                DisplayConfigurationChanged(this, new DisplayConfigurationChangedEventArgs(committed));
            }
        }

        /// <summary>
        /// Shows the sample chapter BibleViewExample{language}.xml (else BibleViewExample.xml) of
        /// the application folder with the working copy; without the file the preview stays empty.
        /// </summary>
        public void ShowPreview()
        {
            // Cleared first, because every font change and every assignment draws the preview
            // again.
            _rtfPreview.Document.Blocks.Clear();

            // Example: with UI culture de-DE, TwoLetterISOLanguageName gives "de", so
            // BibleViewExamplede.xml is tried before BibleViewExample.xml.
            string fileName = Path.Combine(CommonFunctions.GetApplicationRootFolder(), string.Format("BibleViewExample{0}.xml", System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName));
            if (!File.Exists(fileName))
            {
                fileName = Path.Combine(CommonFunctions.GetApplicationRootFolder(), "BibleViewExample.xml");
            }
            if (!File.Exists(fileName))
            {
                return;
            }

            // A file that is not well-formed XML makes Load throw, and the exception is not caught
            // here.
            XElement chapter = XElement.Load(fileName);
            Paragraph header = new Paragraph(PrepareRun((string)chapter.Attribute("header") + " - ", _tempDisplayConfiguration.HeaderFont));
            header.Inlines.Add(PrepareRun((string)chapter.Attribute("translation"), _tempDisplayConfiguration.TranslationFont));
            _rtfPreview.Document.Blocks.Add(header);

            foreach (XElement verse in chapter.Elements("Verse"))
            {
                // A verse with no selected attribute counts as not selected.
                bool isSelected = (bool?)verse.Attribute("selected") == true;
                Paragraph verseParagraph = new Paragraph(PrepareRun((string)verse.Attribute("number") + ". ", _tempDisplayConfiguration.NumberingFont));
                _rtfPreview.Document.Blocks.Add(verseParagraph);
                // Each Text element must carry a type attribute that names a TextPartType exactly,
                // case included; a missing or unknown name makes Enum.Parse throw out of
                // ShowPreview.
                foreach (XElement text in verse.Elements("Text"))
                {
                    // The type attribute must be a TextPartType name.
                    switch ((TextPartType)Enum.Parse(typeof(TextPartType), (string)text.Attribute("type")))
                    {
                        case TextPartType.MidTextTitle:
                            // A title goes in before the verse's own paragraph, so it sits above
                            // the verse number even when it is listed after text parts.
                            _rtfPreview.Document.Blocks.InsertBefore(verseParagraph, new Paragraph(PrepareRun(text.Value, _tempDisplayConfiguration.MidTextTitleFont)));
                            break;
                        case TextPartType.ExtraInfoText:
                            // Extra information is appended at the end of the document built so
                            // far, below the verse paragraph and below any earlier extra
                            // information of that verse.
                            _rtfPreview.Document.Blocks.Add(new Paragraph(PrepareRun(text.Value, _tempDisplayConfiguration.ExtraInfoFont)));
                            break;
                        case TextPartType.JesusWords:
                            // In a selected verse every inline part, whatever its type, takes
                            // SelectedVerseFont; titles and extra information keep their own
                            // fonts.
                            verseParagraph.Inlines.Add(PrepareRun(text.Value, isSelected ? _tempDisplayConfiguration.SelectedVerseFont : _tempDisplayConfiguration.JesusWordFont));
                            break;
                        case TextPartType.Quote:
                            verseParagraph.Inlines.Add(PrepareRun(text.Value, isSelected ? _tempDisplayConfiguration.SelectedVerseFont : _tempDisplayConfiguration.QuoteFont));
                            break;
                        // Every other type is drawn with TextFont.
                        default:
                            verseParagraph.Inlines.Add(PrepareRun(text.Value, isSelected ? _tempDisplayConfiguration.SelectedVerseFont : _tempDisplayConfiguration.TextFont));
                            break;
                    }
                }
            }

            // The words of the find attribute are marked as found words are.
            string found = (string)chapter.Attribute("find");
            // The find attribute is used as a regular expression matched without regard to case;
            // each match that FindNext returns, until it returns null, gets the SelectionColour
            // background.
            if (!string.IsNullOrEmpty(found))
            {
                RtfFindAndReplaceManager finder = new RtfFindAndReplaceManager(_rtfPreview.Document);
                Regex regex = new Regex(found, RegexOptions.IgnoreCase);
                for (TextRange range = finder.FindNext(regex); range != null; range = finder.FindNext(regex))
                {
                    range.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(_tempDisplayConfiguration.SelectionColour));
                }
            }
        }

        /// <summary>
        /// Each property is applied only when the font defines it, so unset values come from the
        /// document.
        /// </summary>
        private Run PrepareRun(string text, ExFont fontDef)
        {
            // Example: the default HeaderFont sets only size 18 and bold, so the header run gets
            // those two and inherits family and colour from the preview document.
            Run run = new Run(text);
            if (!string.IsNullOrEmpty(fontDef.FontName)) run.FontFamily = new FontFamily(fontDef.FontName);
            if (fontDef.FontColour.HasValue) run.Foreground = new SolidColorBrush(fontDef.FontColour.Value);
            if (fontDef.BacgroundColour.HasValue) run.Background = new SolidColorBrush(fontDef.BacgroundColour.Value);
            if (fontDef.FontSize.HasValue) run.FontSize = fontDef.FontSize.Value;
            if (fontDef.FontWeightValue.HasValue) run.FontWeight = fontDef.FontWeightValue.Value;
            if (fontDef.FontStyle.HasValue) run.FontStyle = fontDef.FontStyle.Value;
            return run;
        }

        /// <summary>
        /// The button name picks a font of the working copy; a button matching none of the nine
        /// names leaves font null and edits the found-word colour instead.
        /// </summary>
        private void ChangeFont_Click(object sender, RoutedEventArgs e)
        {
            ExFont font = null;
            switch (((Button)sender).Name)
            {
                case nameof(ButtonHeaderFont): font = _tempDisplayConfiguration.HeaderFont; break;
                case nameof(ButtonNumberingFont): font = _tempDisplayConfiguration.NumberingFont; break;
                case nameof(ButtonTranslationFont): font = _tempDisplayConfiguration.TranslationFont; break;
                case nameof(ButtonTextFont): font = _tempDisplayConfiguration.TextFont; break;
                case nameof(ButtonJesusWordFont): font = _tempDisplayConfiguration.JesusWordFont; break;
                case nameof(ButtonQuoteFont): font = _tempDisplayConfiguration.QuoteFont; break;
                case nameof(ButtonSelectedVerseFont): font = _tempDisplayConfiguration.SelectedVerseFont; break;
                case nameof(ButtonMidTextTitleFont): font = _tempDisplayConfiguration.MidTextTitleFont; break;
                case nameof(ButtonExtraInfoFont): font = _tempDisplayConfiguration.ExtraInfoFont; break;
            }

            if (font != null)
            {
                FontChooser fontDialog = SetValuesForFontDialog(font);
                if (fontDialog.ShowDialog() == true)
                {
                    // After OK all five values are written, so a font that left some of them unset
                    // now defines them all; its background colour is not touched.
                    font.FontSize = fontDialog.SelectedFontSize;
                    font.FontName = fontDialog.SelectedFontFamily.Source;
                    font.FontWeightValue = fontDialog.SelectedFontWeight;
                    font.FontColour = fontDialog.SelectedColor;
                    font.FontStyle = fontDialog.SelectedFontStyle;
                }
            }
            else
            {
                // The found-words colour is taken from the dialog's colour.
                FontChooser fontDialog = SetValuesForFontDialog(new ExFont { FontColour = _tempDisplayConfiguration.SelectionColour });
                // Only the chosen colour is kept; the size, family, weight and style chosen in the
                // dialog are ignored here.
                if (fontDialog.ShowDialog() == true)
                {
                    _tempDisplayConfiguration.SelectionColour = fontDialog.SelectedColor;
                }
            }
            // The preview is redrawn even when the dialog was cancelled.
            ShowPreview();
        }

        /// <summary>
        /// Only the values the font defines are preset; the rest keep the dialog's own defaults.
        /// </summary>
        private FontChooser SetValuesForFontDialog(ExFont exFont)
        {
            FontChooser fontDialog = new FontChooser();
            fontDialog.Owner = Window.GetWindow(this);
            if (exFont.FontSize.HasValue) fontDialog.SelectedFontSize = exFont.FontSize.Value;
            if (!string.IsNullOrEmpty(exFont.FontName)) fontDialog.SelectedFontFamily = new FontFamily(exFont.FontName);
            if (exFont.FontWeightValue.HasValue) fontDialog.SelectedFontWeight = exFont.FontWeightValue.Value;
            if (exFont.FontColour.HasValue) fontDialog.SelectedColor = exFont.FontColour.Value;
            if (exFont.FontStyle.HasValue) fontDialog.SelectedFontStyle = exFont.FontStyle.Value;
            return fontDialog;
        }
    }
}
