/*
 * Holds one verse of one Bible as a list of typed text parts, with its location and an optional
 * search score. Read-only properties rebuild the title, the extra information and the body text on
 * each access by joining the matching parts with single spaces. These, the score and the tag are
 * excluded from XML serialization.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml.Serialization;

namespace Source.BibleData
{
  [Serializable]
  public class VerseText : IComparable
  {
    public BibleInfo Bible { get; set; }

    public Collection<TextPart> TextParts { get; set; }

    /// <summary>
    /// Set only by the four-argument constructor; it is zero otherwise.
    /// </summary>
    [XmlIgnore]
    public float Score { get; private set; }

    [XmlIgnore]
    public string TextTitle
    {
      get
      {
        if (TextParts != null) {
          StringBuilder sb = new StringBuilder();
          foreach (TextPart p in TextParts) {
            if (p.TextType == TextPartType.MidTextTitle) {
              sb.Append(p.Text);
              sb.Append(" ");
            }
          }
          if (sb.Length > 0) {
            // Drops the space appended after the last part. The getter returns an empty string,
            // never null, when no part matches; the next two getters follow the same pattern.
            sb.Length = sb.Length - 1;
            return sb.ToString();
          }
        }
        return "";
      }
    }

    [XmlIgnore]
    public string TextExtraInformation
    {
      get
      {
        if (TextParts != null) {
          StringBuilder sb = new StringBuilder();
          foreach (TextPart p in TextParts) {
            if (p.TextType == TextPartType.ExtraInfoText) {
              sb.Append(p.Text);
              sb.Append(" ");
            }
          }
          if (sb.Length > 0) {
            sb.Length = sb.Length - 1;
            return sb.ToString();
          }
        }
        return "";
      }
    }

    [XmlIgnore]
    public string Text
    {
      get
      {
        if (TextParts != null) {
          StringBuilder sb = new StringBuilder();
          foreach (TextPart p in TextParts) {
            // Body text combines plain text, quotes and Jesus' words in stored order, leaving out
            // titles, extra information and notes.
            if (p.TextType == TextPartType.Text || p.TextType == TextPartType.Quote || p.TextType == TextPartType.JesusWords) {
              sb.Append(p.Text);
              sb.Append(" ");
            }
          }
          if (sb.Length > 0) {
            sb.Length = sb.Length - 1;
            return sb.ToString();
          }
        }
        return "";
      }
    }

    public VerseNumber Location { get; set; }

    [XmlIgnore]
    public object Tag { get; private set; }

    public VerseText()
    {
      // Every constructor chains here, so TextParts starts empty rather than null. The getters
      // still check for null because the public setter can replace it.
      TextParts = new Collection<TextPart>();
    }

    public VerseText(BibleInfo bible, VerseNumber verseNumber, string verseText, float score) : this()
    {
      this.Bible = bible;
      this.Location = verseNumber;
      this.TextParts.Add(new TextPart(verseText, TextPartType.Text));
      this.Score = score;
    }

    public VerseText(BibleInfo bible, VerseNumber verseNumber, string verseText) : this()
    {
      this.Bible = bible;
      this.Location = verseNumber;
      this.TextParts.Add(new TextPart(verseText, TextPartType.Text));
    }

    public VerseText(BibleInfo bible, VerseNumber verseNumber) : this()
    {
      this.Bible = bible;
      this.Location = verseNumber;
    }

    /// <summary>
    /// obj must be a VerseText with a Location, or the cast or the call throws.
    /// </summary>
    public int CompareTo(object obj)
    {
      // Orders by the zero-padded code of the location, so text order matches numeric order:
      // chapter 9 ("001009") sorts before chapter 10 ("001010").
      return Location.ToString().CompareTo(((VerseText)obj).Location.ToString());
    }

    public string GetLocationTitle(bool shortName)
    {
      // Needs both Bible and Location set, since book names come from this verse's own Bible.
      return Location.ToString(Bible.BibleBooks, shortName);
    }
  }
}
