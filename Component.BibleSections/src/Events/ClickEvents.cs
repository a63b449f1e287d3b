/*
 * Carries a section to show from the sections list to the module proxy: book, section text, Bible
 * and an optional verse range.
 */
using Source.BibleData;


namespace Component.BibleSections.Events
  {
  public delegate void ShowBibleVerseEventHandler(object sender, ShowBibleVerseEventArgs e);

  public class ShowBibleVerseEventArgs
    {
    public BibleBook BibleBookInfo { get; private set; }
    public VerseText VerseText { get; private set; }
    public BibleInfo CurrentBible { get; private set; }
    public VerseRange SelectedText { get; private set; }

    /// <summary>
    /// Leaves every property null; private setters mean only the other constructor fills them.
    /// </summary>
    public ShowBibleVerseEventArgs()
      {
      }

    public ShowBibleVerseEventArgs(BibleBook bibleBookInfo, VerseText verseText, BibleInfo currentBible, VerseRange selectedText)
      {
      BibleBookInfo = bibleBookInfo;
      VerseText = verseText;
      CurrentBible = currentBible;
      SelectedText = selectedText;
      }
    }
  }
