using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Source.BibleData.Resource;

namespace Source.BibleData
{
  /// <summary>
  /// A book of one Bible, found by its number (Code.Book), not by its place in the list.
  /// </summary>
  [Serializable]
  public class BibleBook
  {
    /// <summary>The book-level code: only Book is set.</summary>
    public VerseNumber Code { get; set; }

    public string ShortName { get; set; }

    public string FullName { get; set; }

    public string BookInfoText { get; set; }

    /// <summary>The TypeName of the BibleBookGroup the book belongs to.</summary>
    public string GroupTypeName { get; set; }

    /// <summary>The highest chapter that has verses.</summary>
    public int ChapterCount { get; set; }

    [XmlIgnore]
    public BibleInfo Bible { get; set; }

    /// <summary>
    /// The verses of a chapter in verse order; null when they cannot be read.
    /// </summary>
    public Collection<VerseText> ReadChapterVerses(int chapter)
    {
      return BibleManager.ReadChapter(Bible, new VerseNumber(Code.Book, chapter));
    }

    public override string ToString()
    {
      return FullName;
    }
  }
}
