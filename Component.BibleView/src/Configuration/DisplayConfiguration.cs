using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Bible.Module.Common;

namespace Component.BibleView.Configuration
{
    /// <summary>
    /// The fonts of each kind of Bible text and the colour that marks found words. Every font
    /// exists from the start; a font value left empty is taken from the view.
    /// </summary>
    [Serializable]
    public class DisplayConfiguration
    {
        public DisplayConfiguration()
        {
            this.HeaderFont = new ExFont { FontSize = 18, FontWeightValue = FontWeights.Bold };
            this.NumberingFont = new ExFont { FontColour = Colors.Gray };
            this.TextFont = new ExFont();
            this.JesusWordFont = new ExFont { FontColour = Colors.DarkRed };
            this.QuoteFont = new ExFont { FontStyle = FontStyles.Italic };
            this.SelectedVerseFont = new ExFont { FontWeightValue = FontWeights.Bold };
            this.ExtraInfoFont = new ExFont { FontColour = Colors.Gray, FontStyle = FontStyles.Italic };
            this.MidTextTitleFont = new ExFont { FontWeightValue = FontWeights.Bold };
            this.TranslationFont = new ExFont { FontColour = Colors.Gray };
            this.SelectionColour = Colors.Yellow;
        }

        /// <summary>
        /// The chapter header ("Book n - Translation").
        /// </summary>
        public ExFont HeaderFont { get; set; }

        public ExFont NumberingFont { get; set; }

        /// <summary>
        /// The verse text.
        /// </summary>
        public ExFont TextFont { get; set; }

        public ExFont JesusWordFont { get; set; }

        public ExFont QuoteFont { get; set; }

        /// <summary>
        /// The text of the verses to select.
        /// </summary>
        public ExFont SelectedVerseFont { get; set; }

        /// <summary>
        /// Notes and other information on a verse.
        /// </summary>
        public ExFont ExtraInfoFont { get; set; }

        /// <summary>
        /// Section titles inside the text.
        /// </summary>
        public ExFont MidTextTitleFont { get; set; }

        /// <summary>
        /// The name or code of a translation.
        /// </summary>
        public ExFont TranslationFont { get; set; }

        /// <summary>
        /// Background of the found words.
        /// </summary>
        public Color SelectionColour { get; set; }

        /// <summary>
        /// A copy that shares nothing with this configuration.
        /// </summary>
        public DisplayConfiguration DeepCopy()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DisplayConfiguration));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, this);
                stream.Position = 0;
                return (DisplayConfiguration)serializer.Deserialize(stream);
            }
        }
    }
}
