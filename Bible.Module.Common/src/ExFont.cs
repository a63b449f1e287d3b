/*
 * Holds optional font settings that can be written to XML. FontWeightValue and FontStyle are WPF
 * structs marked XmlIgnore, so serialization goes through OpenFontWeightValue and OpenFontStle
 * instead. These two convert to and from the WPF values as an OpenType number and an ExFontStyles
 * value. Every property is nullable, and null passes unchanged through both conversions.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows;

namespace Bible.Module.Common
{
    /// <summary>
    /// Adds some proerties to the system font to add persistence and eazy modification.
    /// </summary>
    [Serializable]
    public class ExFont
    {
        public double? FontSize { get; set; }
        public Color? FontColour { get; set; }
        public string FontName { get; set; }
        public Color? BacgroundColour { get; set; }
        
        /// <summary>
        /// Stores the weight as its OpenType number, so FontWeights.Bold reads back as 700 and
        /// setting 400 gives FontWeights.Normal; values outside 1 to 999 make
        /// FontWeight.FromOpenTypeWeight throw.
        /// </summary>
        public int? OpenFontWeightValue
        {
            get
            {
                if (!this.FontWeightValue.HasValue) return null;
                else return FontWeightValue.Value.ToOpenTypeWeight();
            }
            set 
            {
                if (!value.HasValue) this.FontWeightValue = null;
                else this.FontWeightValue = FontWeight.FromOpenTypeWeight(value.Value);
            }
        }

        /// <summary>
        /// The values are powers of two, but only single values map to a FontStyle; a combined
        /// value such as 6 falls to the default case and sets FontStyle to null.
        /// </summary>
        public enum ExFontStyles { Normal = 1, Italic = 2, Oblique = 4 }

        public ExFontStyles? OpenFontStle
        {
            get {
                if (!this.FontStyle.HasValue) return null;

                if (this.FontStyle.Value == System.Windows.FontStyles.Italic)
                    return ExFontStyles.Italic;

                if (this.FontStyle.Value == System.Windows.FontStyles.Normal)
                    return ExFontStyles.Normal;

                if (this.FontStyle.Value == System.Windows.FontStyles.Oblique)
                    return ExFontStyles.Oblique;

                return null;
            }
            set {
                if (!value.HasValue) this.FontStyle = null;
                else
                {
                    switch (value.Value)  { 
                        case ExFontStyles.Italic: {
                            this.FontStyle = System.Windows.FontStyles.Italic;
                            break;
                        }
                        case ExFontStyles.Normal: {
                            this.FontStyle = System.Windows.FontStyles.Normal;
                            break;
                        }
                        case ExFontStyles.Oblique: {
                            this.FontStyle = System.Windows.FontStyles.Oblique;
                            break;
                       }
                        default: {
                            this.FontStyle = null;
                            break;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Not written to XML directly; OpenFontWeightValue carries this value instead.
        /// </summary>
        [XmlIgnore]
        public FontWeight? FontWeightValue { get; set; }

        [XmlIgnore]
        public FontStyle? FontStyle { get; set; }


        public ExFont() { }

        public ExFont(double? fontSize, Color? fontColour, Color? backgroundColour, string fontName, FontWeight? fontWeight, FontStyle? fontStyle)
            : this()
        {
            this.FontSize = fontSize;
            this.FontColour = fontColour;
            this.BacgroundColour = backgroundColour;
            this.FontName = fontName;
            this.FontWeightValue = fontWeight;
            this.FontStyle = fontStyle;
        }
    }
}
