namespace Component.BibleManager.Events
{
    using Source.BibleData;

    /// <summary>
    /// The show bible books event handler.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    public delegate void ShowBibleBooksEventHandler(object sender, ShowBibleBooksEventArgs e);

    /// <summary>
    /// The chapter chosen in the books explorer, with its book (null when the Bible lacks it).
    /// </summary>
    public class ShowBibleBooksEventArgs
    {
        /// <summary>
        /// Gets the book of the chapter.
        /// </summary>
        public BibleBook BibleBookInfo { get; private set; }

        /// <summary>
        /// Gets the chapter code.
        /// </summary>
        public VerseNumber VerseCode { get; private set; }

        public ShowBibleBooksEventArgs(BibleBook bibleBookInfo, VerseNumber verseCode)
        {
            this.BibleBookInfo = bibleBookInfo;
            this.VerseCode = verseCode;
        }
    }
}
