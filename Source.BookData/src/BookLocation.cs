using System;
using System.Linq;

namespace Source.BookData
{
    /// <summary>
    /// A place in a book: the book (by its code), the chapter (by its id) and, optionally, the
    /// paragraph (by its sequence number). Its string form "Code|ChapterId|Paragraph" is what
    /// bookmarks store and the string constructor reads back.
    /// </summary>
    public class BookLocation : IComparable
    {
        #region Private Variables

        private const char SEPARATOR = '|';

        private readonly string _bookCode;
        private readonly Guid _chapterId;
        private BookInfo _book;
        private BookChapter _chapter;

        #endregion

        #region Properties

        /// <summary>
        /// The sequence number of the paragraph in its chapter; null for the whole chapter.
        /// </summary>
        public int? ParagraphNumber { get; private set; }

        #endregion

        #region Constructors

        public BookLocation(BookInfo book, BookChapter chapter, int? paragraphNumber)
        {
            _book = book;
            _chapter = chapter;
            _bookCode = book.Code;
            _chapterId = chapter == null ? Guid.Empty : chapter.Id;
            ParagraphNumber = paragraphNumber;
        }

        /// <summary>
        /// Reads the string form made by <see cref="ToString"/>; parts that do not read leave
        /// the location invalid.
        /// </summary>
        public BookLocation(string location)
        {
            string[] parts = (location ?? string.Empty).Split(SEPARATOR);
            _bookCode = parts[0];

            Guid chapterId;
            if (parts.Length > 1 && Guid.TryParse(parts[1], out chapterId))
            {
                _chapterId = chapterId;
            }

            int paragraph;
            if (parts.Length > 2 && int.TryParse(parts[2], out paragraph))
            {
                ParagraphNumber = paragraph;
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// True when the book and the chapter are found.
        /// </summary>
        public bool IsValid()
        {
            return GetBookChapter() != null;
        }

        /// <summary>
        /// The book among the installed ones, by its code; null if none has it.
        /// </summary>
        public BookInfo GetBookInfo()
        {
            if (_book == null)
            {
                _book = BookInfo.FindAvailableBooks().FirstOrDefault(
                    b => string.Equals(b.Code, _bookCode, StringComparison.OrdinalIgnoreCase));
            }
            return _book;
        }

        /// <summary>
        /// The chapter in its book, by its id; null if not found.
        /// </summary>
        public BookChapter GetBookChapter()
        {
            if (_chapter == null && GetBookInfo() != null)
            {
                _chapter = _book.Chapters.FirstOrDefault(c => c.Id == _chapterId);
            }
            return _chapter;
        }

        /// <summary>
        /// The location for people: book title (or code, in short form), chapter title and
        /// paragraph number.
        /// </summary>
        public string GetReadableLocation(bool shortForm)
        {
            BookInfo book = GetBookInfo();
            string text = book == null ? _bookCode : (shortForm ? book.Code : book.Title);

            BookChapter chapter = GetBookChapter();
            if (chapter != null)
            {
                text = string.Format("{0}, {1}", text, chapter.Title);
            }
            if (ParagraphNumber.HasValue)
            {
                text = string.Format("{0}, {1}", text, ParagraphNumber);
            }
            return text;
        }

        public override string ToString()
        {
            return string.Format("{0}{1}{2}{1}{3}", _bookCode, SEPARATOR, _chapterId, ParagraphNumber);
        }

        #endregion

        #region Comparison

        public override bool Equals(object obj)
        {
            BookLocation other = obj as BookLocation;
            return other != null && string.Equals(_bookCode, other._bookCode, StringComparison.OrdinalIgnoreCase)
                && _chapterId == other._chapterId && ParagraphNumber == other.ParagraphNumber;
        }

        public override int GetHashCode()
        {
            return ToString().ToUpperInvariant().GetHashCode();
        }

        public static bool operator ==(BookLocation a, BookLocation b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(BookLocation a, BookLocation b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Orders by book code, then chapter order, then paragraph (search results are sorted so).
        /// </summary>
        public int CompareTo(object obj)
        {
            BookLocation other = obj as BookLocation;
            if (other == null)
            {
                return 1;
            }

            int result = string.Compare(_bookCode, other._bookCode, StringComparison.OrdinalIgnoreCase);
            if (result == 0 && _chapterId != other._chapterId)
            {
                BookChapter chapter = GetBookChapter();
                BookChapter otherChapter = other.GetBookChapter();
                result = chapter != null && otherChapter != null
                    ? chapter.SequenceNo.CompareTo(otherChapter.SequenceNo)
                    : _chapterId.CompareTo(other._chapterId);
            }
            if (result == 0)
            {
                result = Nullable.Compare(ParagraphNumber, other.ParagraphNumber);
            }
            return result;
        }

        #endregion
    }
}
