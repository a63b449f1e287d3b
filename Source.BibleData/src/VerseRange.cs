/*
 * Describes a span of verses between two verse numbers; a single verse is a span whose ends are
 * equal. It can test whether a verse falls inside the span and fetch the span's text from the
 * leading translation. It can also format the span as a reference, using book names either from
 * the first selected Bible in the settings bucket or from a supplied book list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Bible.Common;

namespace Source.BibleData
{
  [Serializable]
  public class VerseRange
  {
    public VerseNumber VerseFrom { get; set; }
    public VerseNumber VerseTo { get; set; }

    public VerseRange()
    {
    }

    public VerseRange(VerseNumber singleVerse)
    {
      // Both ends share one VerseNumber, so the range formats as a single verse.
      VerseFrom = VerseTo = singleVerse;
    }

    public VerseRange(string from, string to)
    {
      VerseFrom = new VerseNumber(from);
      VerseTo = new VerseNumber(to);
    }

    public VerseRange(VerseNumber from, VerseNumber to)
    {
      VerseFrom = from;
      VerseTo = to;
    }

    public Collection<VerseText> GetVersesInRange()
    {
      //read default (leading translation) Bible
      BibleInfo bible = BibleInfo.GetLeadingTranslation();
      // Returns null, not an empty collection, when there is no leading translation.
      if (bible != null) {
    	  return bible.ReadBibleText(this);
    	}
    	return null;
    }

    public bool IsVerseWithinRange(VerseNumber currentNumber)
    {
      // A range with only one end set matches just that verse. Otherwise the verse must lie
      // between the ends, both included, by VerseNumber's comparison operators.
      if (VerseFrom != null && VerseTo == null && currentNumber == VerseFrom) {
        return true;
      } else if (VerseFrom == null && VerseTo != null && currentNumber == VerseTo) {
        return true;
      } else if (currentNumber >= VerseFrom && currentNumber <= VerseTo) {
        return true;
      } else {
        return false;
      }
    }

    public override string ToString()
    {
      string result = VerseFrom.ToString();
      // Appends "-" and the end only when the two ends differ.
      if (VerseFrom != VerseTo) {
        result = result + "-" + VerseTo.ToString();
      }
      return result;
    }

    public string ToString(bool shortName)
    {
      // The first selected Bible supplies the book names. ":" is used when no separator is stored.
      Collection<BibleInfo> selectedBibles = CommonFunctions.GetObjectFromSettingsBucket<Collection<BibleInfo>>("SelectedBibles");
      string chapterVerseSeparator = CommonFunctions.GetObjectFromSettingsBucket<string>("ChapterVerseSeparator");
      if (selectedBibles != null && selectedBibles.Count > 0) {
        if (string.IsNullOrEmpty(chapterVerseSeparator)) {
          chapterVerseSeparator = ":";
        }
        // Any exception while formatting is swallowed and yields an empty string, as does having
        // no selected Bible.
        try {
          return ToString(selectedBibles[0].BibleBooks, shortName, chapterVerseSeparator);
        } catch {
        }
      }
      return "";
    }

    public string ToString(Collection<BibleBook> books, bool shortName, string chapterVerseSeparator)
    {
      // A single verse is formatted entirely by VerseNumber.
      if (VerseFrom == VerseTo) {
        return VerseFrom.ToString(books, shortName, chapterVerseSeparator);
      } else {
        string referenceText = string.Empty;
        // Books are found by their numbers, as a Bible may lack books.
        BibleBook fromBook = books == null ? null : books.FirstOrDefault(b => b.Code != null && b.Code.Book == VerseFrom.Book);
        BibleBook toBook = books == null ? null : books.FirstOrDefault(b => b.Code != null && b.Code.Book == VerseTo.Book);
        // If the start book is not in the list, the result is empty. If only the end book is
        // missing, the text stops after " - ".
        if (fromBook != null) {
          if (shortName) {
            referenceText = fromBook.ShortName;
          } else {
            referenceText = fromBook.FullName;
          }
          if (VerseFrom.Chapter.HasValue) {
            referenceText += " " + VerseFrom.Chapter.ToString();
            if (VerseFrom.Verse.HasValue) {
              referenceText += chapterVerseSeparator + VerseFrom.Verse.ToString();
            }
          }
          referenceText += " - ";
          if (toBook != null) {
            // The end book is named only when it differs. With short names and ":", John 3:16 to
            // Acts 1:2 gives "John 3:16 - Acts 1:2", while John 3:16 to John 3:18 skips book and
            // chapter and gives "John 3:16 - 18".
            if (VerseFrom.Book != VerseTo.Book) {
              if (shortName) {
                referenceText += toBook.ShortName;
              } else {
                referenceText += toBook.FullName;
              }
            }
            if (VerseTo.Chapter.HasValue) {
              bool otherChapter = VerseFrom.Book != VerseTo.Book || VerseFrom.Chapter != VerseTo.Chapter;
              if (otherChapter) {
                referenceText += " " + VerseTo.Chapter.ToString() + (VerseTo.Verse.HasValue ? chapterVerseSeparator : string.Empty);
              }
              // The end verse is left out when it repeats the start verse in the same chapter.
              if (VerseTo.Verse.HasValue && (otherChapter || VerseFrom.Verse != VerseTo.Verse)) {
                referenceText += VerseTo.Verse.ToString();
              }
            }
          }
        }
        return referenceText;
      }
    }
  }
}
