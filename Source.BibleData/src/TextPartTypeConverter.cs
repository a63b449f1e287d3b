/*
 * Maps TextPartType values to and from display strings held in the assembly resources, so each
 * kind of text part can be shown and chosen by name. Both directions cover the same six values. A
 * string or value outside them raises ArgumentException instead of falling back to a default.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Source.BibleData.Properties;

namespace Source.BibleData
{
  public class TextPartTypeConverter : TypeConverter
  {
    /// <summary>
    /// Compares with exact ordinal string equality against the resource strings, and the culture
    /// argument is not used. The value must be a string or the cast throws.
    /// </summary>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      string v = (string)value;
      TextPartType result = TextPartType.Text;
      if (v.Equals(Resources.BibleTextTypeExtraInfoText)) {
        result = TextPartType.ExtraInfoText;
      } else if (v.Equals(Resources.BibleTextTypeMidTextTitle)) {
        result = TextPartType.MidTextTitle;
      } else if (v.Equals(Resources.BibleTextTypeJesusWords)) {
        result = TextPartType.JesusWords;
      } else if (v.Equals(Resources.BibleTextTypeQuote)) {
        result = TextPartType.Quote;
      } else if (v.Equals(Resources.BibleTextTypeText)) {
        result = TextPartType.Text;
      } else if (v.Equals(Resources.BibleTextTypeNote)) {
        result = TextPartType.Note;
      } else {
        throw new ArgumentException("Unknown type to convert from string");
      }
      return result;
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      // The value is unboxed without looking at destinationType, so any input that is not a
      // TextPartType fails the cast.
      TextPartType v = (TextPartType)value;
      string result = string.Empty;
      switch (v) {
        case TextPartType.ExtraInfoText: result = Resources.BibleTextTypeExtraInfoText; break;
        case TextPartType.MidTextTitle: result = Resources.BibleTextTypeMidTextTitle; break;
        case TextPartType.JesusWords: result = Resources.BibleTextTypeJesusWords; break;
        case TextPartType.Quote: result = Resources.BibleTextTypeQuote; break;
        case TextPartType.Text: result = Resources.BibleTextTypeText; break;
        case TextPartType.Note: result = Resources.BibleTextTypeNote; break;
        default: throw new ArgumentException("Unknown type to convert to string");
      }
      return result;
    }
  }
}
