using System;
using Source.BookData.Data;

namespace Source.BookData
{
    /// <summary>
    /// A chapter of a book with its sections (paragraphs, titles, quotes...).
    /// </summary>
    public class BookChapter
    {
        #region Private Variables

        private ChapterTextCollection _textItems;

        #endregion

        #region Properties

        /// <summary>
        /// Identifies the chapter in its book; empty until the chapter is first saved.
        /// </summary>
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string ChapterSummary { get; set; }
        public string ChapterAuthors { get; set; }
        public int StartingPageNo { get; set; }
        public int SequenceNo { get; set; }

        /// <summary>
        /// The book the chapter belongs to; set when the chapter is added to its Chapters.
        /// </summary>
        public BookInfo ParentBook { get; set; }

        /// <summary>
        /// The sections in order, read from the book file on first use.
        /// </summary>
        public ChapterTextCollection TextItems
        {
            get
            {
                if (_textItems == null)
                {
                    _textItems = BookManager.ReadChapterSections(this);
                }
                return _textItems;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// A new chapter, with no sections yet.
        /// </summary>
        public BookChapter()
        {
            _textItems = new ChapterTextCollection(this);
        }

        /// <summary>
        /// A stored chapter; its sections are read when first asked for.
        /// </summary>
        public BookChapter(Guid id)
        {
            Id = id;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Saves the chapter with all its sections; a new chapter is added at the end of the book.
        /// </summary>
        public void SaveChapterInformation()
        {
            // The stored sections are read before the save rewrites them.
            ChapterTextCollection sections = TextItems;
            BookManager.SaveBookChapter(this);
        }

        public override string ToString()
        {
            return Title;
        }

        #endregion
    }
}
