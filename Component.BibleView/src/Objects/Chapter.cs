using System.Collections.ObjectModel;
using Source.BibleData;

namespace Component.BibleView.Objects
{
    /// <summary>
    /// One chapter of one translation, as the Bible views show it.
    /// </summary>
    public class Chapter
    {
        /// <summary>
        /// Reads the chapter of the location from the translation. A translation that lacks the
        /// book gives no BibleBook and no verses; a chapter that cannot be read gives no verses.
        /// </summary>
        public Chapter(BibleInfo bible, VerseNumber location)
        {
            this.Code = new VerseNumber(location.Book, location.Chapter);
            this.ChapterNumber = location.Chapter.Value;
            this.TranslationName = bible.Title;
            this.BibleBook = bible.GetBibleBook(location);
            if (this.BibleBook != null)
            {
                this.BibleBook.Bible = bible;
                this.Verses = this.BibleBook.ReadChapterVerses(this.ChapterNumber) ?? new Collection<VerseText>();
            }
        }

        /// <summary>
        /// Book and chapter.
        /// </summary>
        public VerseNumber Code { get; private set; }

        public BibleBook BibleBook { get; private set; }

        public int ChapterNumber { get; private set; }

        /// <summary>
        /// The verses in verse order; null when the translation lacks the book.
        /// </summary>
        public Collection<VerseText> Verses { get; private set; }

        public string TranslationName { get; private set; }
    }
}
