using System;
using System.Windows;
using System.Windows.Media;
using Bible.Module.Common;

namespace Component.BookView.Configuration
{
    /// <summary>
    /// Raised when the settings page commits a display configuration.
    /// </summary>
    internal delegate void DisplayConfigurationChangedEventHandler(object sender, DisplayConfigurationChangedEventArgs e);

    /// <summary>
    /// Fonts of the book reader, one per kind of book text, and the colour that marks found words.
    /// Every font is set by the constructor, so a view never meets a missing one.
    /// </summary>
    [Serializable]
    public class DisplayConfiguration
    {
        #region Properties

        public ExFont StandardTextFont { get; set; }
        public ExFont SelectedTextFont { get; set; }
        public ExFont ChapterTitleFont { get; set; }
        public ExFont ChapterHeaderFont { get; set; }
        public ExFont ChapterFooterFont { get; set; }
        public ExFont ChapterInfoTextFont { get; set; }
        public ExFont ParagraphTitleLevel1Font { get; set; }
        public ExFont ParagraphTitleLevel2Font { get; set; }
        public ExFont QuoteFont { get; set; }

        /// <summary>
        /// Background of the words a search found.
        /// </summary>
        public Color SelectionColour { get; set; }

        #endregion

        #region Constructors

        public DisplayConfiguration()
        {
            StandardTextFont = new ExFont(14, null, null, null, null, null);
            SelectedTextFont = new ExFont(14, null, Colors.LightYellow, null, null, null);
            ChapterTitleFont = new ExFont(20, null, null, null, FontWeights.Bold, null);
            ChapterHeaderFont = new ExFont(12, Colors.Gray, null, null, null, null);
            ChapterFooterFont = new ExFont(11, Colors.Gray, null, null, null, null);
            ChapterInfoTextFont = new ExFont(13, null, null, null, null, FontStyles.Italic);
            ParagraphTitleLevel1Font = new ExFont(17, null, null, null, FontWeights.Bold, null);
            ParagraphTitleLevel2Font = new ExFont(15, null, null, null, FontWeights.Bold, null);
            QuoteFont = new ExFont(null, null, null, null, null, FontStyles.Italic);
            SelectionColour = Colors.Yellow;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// A copy whose fonts are copies too, so that editing it leaves this one as it is.
        /// </summary>
        public DisplayConfiguration DeepCopy()
        {
            return new DisplayConfiguration
            {
                StandardTextFont = CopyFont(StandardTextFont),
                SelectedTextFont = CopyFont(SelectedTextFont),
                ChapterTitleFont = CopyFont(ChapterTitleFont),
                ChapterHeaderFont = CopyFont(ChapterHeaderFont),
                ChapterFooterFont = CopyFont(ChapterFooterFont),
                ChapterInfoTextFont = CopyFont(ChapterInfoTextFont),
                ParagraphTitleLevel1Font = CopyFont(ParagraphTitleLevel1Font),
                ParagraphTitleLevel2Font = CopyFont(ParagraphTitleLevel2Font),
                QuoteFont = CopyFont(QuoteFont),
                SelectionColour = SelectionColour
            };
        }

        private static ExFont CopyFont(ExFont font)
        {
            return font == null ? null : new ExFont(font.FontSize, font.FontColour, font.BacgroundColour, font.FontName, font.FontWeightValue, font.FontStyle);
        }

        #endregion
    }
}
