/*
 * Holds a list of verse ranges and turns it into text in two ways. One is a compact form that the
 * string constructor parses back. The other is a readable reference. ToString(bool) takes the
 * first selected Bible and the chapter-verse separator from the settings bucket, then hands off to
 * the three-argument form. That form writes the first range of each book in full and shortens
 * later ranges by comparing them with the end of the previous range. GetVersesInRange gathers the
 * text of every range from the leading translation.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using Bible.Common;

namespace Source.BibleData
{
  [Serializable]
  public class VerseRangeCollection : Collection<VerseRange>
  {
    public VerseRangeCollection()
    {
    }

    /// <summary>
    /// Reads the form that ToString writes: ranges split on ';', each a single verse or "from-to".
    /// </summary>
    public VerseRangeCollection(string ranges)
    {
      foreach (string range in ranges.Split(';')) {
        // Only the first two pieces are used, so "a-b-c" becomes the range from a to b.
        string[] verses = range.Split('-');
        if (verses.Length == 1) {
          VerseNumber verse = new VerseNumber(verses[0]);
          Add(new VerseRange(verse));
        } else {
          Add(new VerseRange(verses[0], verses[1]));
        }
      }
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      foreach (VerseRange v in this) {
        // Equal ends are compared with VerseNumber's == operator and written once, as in "X;"
        // rather than "X-X;".
        if (v.VerseFrom == v.VerseTo) {
          sb.AppendFormat("{0};", v.VerseFrom);
        } else {
          sb.AppendFormat("{0}-{1};", v.VerseFrom, v.VerseTo);
        }
      }
      // Drops the trailing ';' left by the loop.
      if (sb.Length > 1) {
        sb.Length = sb.Length - 1;
      }
      return sb.ToString();
    }

    /// <summary>
    /// Uses the same settings lookup as VerseRange.ToString(bool): book names come from the first
    /// selected Bible, ":" stands in for a missing separator, and any exception gives "".
    /// </summary>
    public string ToString(bool shortName)
    {
      Collection<BibleInfo> selectedBibles = CommonFunctions.GetObjectFromSettingsBucket<Collection<BibleInfo>>("SelectedBibles");
      string chapterVerseSeparator = CommonFunctions.GetObjectFromSettingsBucket<string>("ChapterVerseSeparator");
      if (selectedBibles != null && selectedBibles.Count > 0) {
        if (string.IsNullOrEmpty(chapterVerseSeparator)) {
          chapterVerseSeparator = ":";
        }
        try {
          return ToString(selectedBibles[0].BibleBooks, shortName, chapterVerseSeparator);
        } catch {
        }
      }
      return "";
    }

    public string ToString(Collection<BibleBook> books, bool shortName, string chapterVerseSeparator)
    {
      // Example: the ranges John 3:16, John 3:18-20 and John 4:2 give "John 3:16, 18-20; 4:2". The
      // first range starts a book and is written in full. The second stays within chapter 3 of the
      // previous end, so only verses are added. The third changes chapter, so it adds "; 4:2".
      switch (Count) {
        case 0:
          return "";
        case 1:
          return this[0].ToString(books, shortName, chapterVerseSeparator);
        default:
          StringBuilder sb = new StringBuilder();
          //more than one range
          VerseNumber lastVerseNumber = null;
          //iterate trough collection of verse ranges
          foreach (VerseRange v in this) {
            //a new book
            if (lastVerseNumber == null || !lastVerseNumber.IsTheSameBook(v.VerseFrom)) {
              if (sb.Length > 0) {
                sb.Append("; ");
              }
              sb.AppendFormat("{0}", v.ToString(books, shortName, chapterVerseSeparator));
            } else {
              // Within the same chapter only verse numbers are added, e.g. "John 3:16, 18-20".
              if (lastVerseNumber.IsTheSameChapter(v.VerseFrom) && lastVerseNumber.IsTheSameChapter(v.VerseTo)) {
                // A range whose start is not a verse adds nothing in this branch.
                if (v.VerseFrom.IsVerse()) {
                  //first verse and last verse are in the same chapter
                  if (sb.Length > 0) {
                    sb.Append(", ");
                    if (v.VerseFrom == v.VerseTo) {
                      sb.AppendFormat("{0}", v.VerseFrom.Verse);
                    } else {
                      sb.AppendFormat("{0}-{1}", v.VerseFrom.Verse, v.VerseTo.Verse);
                    }
                  }
                }
              } else {
                if (sb.Length > 0) {
                  sb.Append("; ");
                }
                if (v.VerseFrom.IsVerse()) {
                  if (v.VerseFrom == v.VerseTo) {
                    sb.AppendFormat("{0}{2}{1}", v.VerseFrom.Chapter, v.VerseFrom.Verse, chapterVerseSeparator);
                  } else {
                    // Within the same book, a range ending in another chapter is written as
                    // "3:36-4:2".
                    if (v.VerseFrom.IsTheSameChapter(v.VerseTo)) {
                      sb.AppendFormat("{0}{3}{1}-{2}", v.VerseFrom.Chapter, v.VerseFrom.Verse, v.VerseTo.Verse, chapterVerseSeparator);
                    } else {
                      sb.AppendFormat("{0}{4}{1}-{2}{4}{3}", v.VerseFrom.Chapter, v.VerseFrom.Verse, v.VerseTo.Chapter, v.VerseTo.Verse, chapterVerseSeparator);
                    }
                  }
                } else {
                  // Ranges without verses write only chapter numbers, such as "5" or "5-6".
                  if (v.VerseFrom == v.VerseTo) {
                    sb.AppendFormat("{0}", v.VerseFrom.Chapter);
                  } else {
                    sb.AppendFormat("{0}-{1}", v.VerseFrom.Chapter, v.VerseTo.Chapter);
                  }
                }
              }
            }
            // Compares the next range against this range's end, not its start.
            lastVerseNumber = v.VerseTo;
          }
          return sb.ToString();
      }
    }

    public Collection<VerseText> GetVersesInRange()
    {
      // Ranges with no text available are skipped, so the result may be empty but never null.
      Collection<VerseText> result = new Collection<VerseText>();
      foreach (VerseRange r in this) {
        // Each range reads the leading translation again, and its verses are added in collection
        // order without sorting.
        Collection<VerseText> currentResult = r.GetVersesInRange();
        if (currentResult != null) {
          foreach (VerseText v in currentResult) {
            result.Add(v);
          }
        }
      }
      return result;
    }
  }
}
