using System.ComponentModel;

namespace Source.BibleData
{
  /// <summary>
  /// How a part of a verse is shown; stored as a number in each Bible file (BibleVerse.TextType),
  /// so the values must not change.
  /// </summary>
  [TypeConverter(typeof(TextPartTypeConverter))]
  public enum TextPartType
  {
    /// <summary>Plain verse text (what a single-text insert writes).</summary>
    Text = 0,
    JesusWords = 1,
    /// <summary>A heading inside the text, such as a section title.</summary>
    MidTextTitle = 2,
    ExtraInfoText = 3,
    Quote = 4,
    Note = 5,
    /// <summary>Kept in the file, never searched.</summary>
    Weed = 6,
    Undefined = 7,
  }
}
