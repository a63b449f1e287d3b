/*
 * VerseNumber holds a Bible reference as three nullable numbers for book, chapter and verse, where
 * the deepest set level decides whether it names a book, a chapter or a verse. It converts to and
 * from a fixed-width code of three zero-padded three-digit fields. ToString() produces that code,
 * the string constructor parses it, and GetHashCode and CompareTo both rest on it. Display
 * overloads find the book by number in a book collection, and ToString(bool) takes the leading
 * Bible and the separator from the settings bucket. The relational operators compare book first,
 * then chapter, then verse.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Bible.Common;
using Source.BibleData.Resource;

namespace Source.BibleData {
    [Serializable]
    public class VerseNumber : IComparable {
        /// <summary>
        /// Null means the level is not given; the setter turns an explicit zero into null, so 0 and
        /// null read alike through the properties.
        /// </summary>
        private int? _book;
        public int? Book {
            get {
                return _book;
            }
            set {
                _book = value != 0 ? value : null;
            }
        }

        private int? _chapter;
        public int? Chapter {
            get {
                return _chapter;
            }
            set {
                _chapter = value != 0 ? value : null;
            }
        }

        private int? _verse;
        public int? Verse {
            get {
                return _verse;
            }
            set {
                _verse = value != 0 ? value : null;
            }
        }

        public VerseNumber() {
            _book = null;
            _chapter = null;
            _verse = null;
        }

        /// <summary>
        /// Verse defaults to null, so a two-argument call builds a chapter reference; zeros become
        /// null just as in the setters.
        /// </summary>
        public VerseNumber(int? book, int? chapter, int? verse = null) {
            _book = book == 0 ? null : book;
            _chapter = chapter == 0 ? null : chapter;
            _verse = verse == 0 ? null : verse;
        }

        /// <summary>
        /// Reads fixed-width fields, e.g. "001002003" gives book 1, chapter 2, verse 3, and
        /// "001002" gives a chapter reference. A code shorter than three characters leaves all
        /// levels null, and characters after the ninth are ignored. Unlike the setters, a "000"
        /// field is stored as 0, not null. A null code throws on Length, and non-numeric fields
        /// make int.Parse throw.
        /// </summary>
        public VerseNumber(string code) {
            if (code.Length < 3) return;
            _book = int.Parse(code.Substring(0, 3));
            if (code.Length < 6) return;
            _chapter = int.Parse(code.Substring(3, 3));
            if (code.Length < 9) return;
            _verse = int.Parse(code.Substring(6, 3));
        }

        /// <summary>
        /// Copies through the setters, so any zero held by the source becomes null in the copy.
        /// </summary>
        public VerseNumber(VerseNumber verseNumber) {
            Book = verseNumber.Book;
            Chapter = verseNumber.Chapter;
            Verse = verseNumber.Verse;
        }

        /// <summary>
        /// Flag controlling whether this number is a verse, Chapter, or Book
        /// </summary>
        public bool IsVerse() {
            // A set verse alone makes this true, even when book or chapter is null.
            return _verse.HasValue;
        }

        /// <summary>
        /// Only the deepest set level counts, so at most one of IsVerse, IsChapter and IsBook is
        /// true, and an all-null number is none of them.
        /// </summary>
        public bool IsChapter() {
            return !_verse.HasValue &&
                    _chapter.HasValue;
        }

        public bool IsBook() {
            return !_verse.HasValue &&
                   !_chapter.HasValue &&
                    _book.HasValue;
        }

        /// <summary>
        /// Both sides must be verses, so two equal chapter references never count as the same
        /// verse.
        /// </summary>
        public bool IsTheSameVerse(VerseNumber numberToCompareTo) {
            if (numberToCompareTo != null && IsVerse() && numberToCompareTo.IsVerse() &&
                Book == numberToCompareTo.Book &&
                Chapter == numberToCompareTo.Chapter &&
                Verse == numberToCompareTo.Verse) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The verse is ignored, so book 1 chapter 2 verse 5 counts as the same chapter as book 1
        /// chapter 2.
        /// </summary>
        public bool IsTheSameChapter(VerseNumber numberToCompareTo) {
            if (numberToCompareTo != null && Book != null && Chapter != null && 
                numberToCompareTo.Book != null && numberToCompareTo.Chapter != null &&  
                Book == numberToCompareTo.Book &&
                Chapter == numberToCompareTo.Chapter) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Two numbers with no book never match, even though their books are equal as nulls.
        /// </summary>
        public bool IsTheSameBook(VerseNumber numberToCompareTo) {
            if (numberToCompareTo != null &&
                numberToCompareTo.Book != null &&
                Book != null && 
                Book == numberToCompareTo.Book) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the backing fields directly and bypasses the setters, so a zero stored by the
        /// string constructor survives here but not in the copy constructor.
        /// </summary>
        public VerseNumber DeepCopy() {
            var returnObject = new VerseNumber();

            returnObject._book = _book;
            returnObject._chapter = _chapter;
            returnObject._verse = _verse;

            return returnObject;
        }

        // Overridden function to get verse string representation
        public override string ToString() {
            // A level is written only when every higher level is set. For example, book 43,
            // chapter 3, verse 16 gives "043003016", while book 1 with a null chapter and verse 5
            // gives just "001". Values above 999 widen their field and shift the later fields.
            var verseNumberAsString = string.Empty;

            if (_book.HasValue) {
                verseNumberAsString = _book.ToString().PadLeft(3, '0');

                if (_chapter.HasValue) {
                    verseNumberAsString += _chapter.ToString().PadLeft(3, '0');

                    if (_verse.HasValue) {
                        verseNumberAsString += _verse.ToString().PadLeft(3, '0');
                    }
                }
            }
            return verseNumberAsString;
        }

        /// <summary>
        /// Uses the short book name.
        /// </summary>
        public string ToString(Collection<BibleBook> books) {
            return ToString(books, true);
        }

        public string ToString(Collection<BibleBook> books, bool shortName) {
            var printableVerseNumber = string.Empty;

            if (books != null) {
                // The book is found by its number, as a Bible may lack books. With no book, or
                // one the list lacks, the result stays empty.
                if (_book.HasValue) {
                    var book = books.FirstOrDefault(b => b.Code != null && b.Code.Book == _book);

                    if (book != null) {
                        printableVerseNumber =
                            shortName
                                ? book.ShortName
                                : book.FullName;

                        if (_chapter.HasValue) {
                            printableVerseNumber += " " + _chapter;
                            if (_verse.HasValue) {
                                // Chapter and verse are joined by a space here, e.g. "ShortName 3
                                // 16".
                                printableVerseNumber += " " + _verse;
                            }
                        }
                    }
                }
            }
            // Try and translate Var to Book, Chapter and Verse
            else {
                // Without a book list, a resource label naming the level is returned instead; an
                // all-null number reaches none of these and yields the empty string.
                if (IsVerse()) return Properties.Resources.BibleVerse;
                if (IsChapter()) return Properties.Resources.BibleChapter;
                if (IsBook()) return Properties.Resources.BibleBook;
            }
            return printableVerseNumber;
        }

        /// <summary>
        /// Same as the overload above except that the separator goes between chapter and verse,
        /// e.g. with ":" the result is "FullName 3:16".
        /// </summary>
        public string ToString(Collection<BibleBook> books, bool shortName, string chapterVerseSeparator) {
            var printableVerseNumber = string.Empty;

            // With no book, or one the list lacks, the result is empty.
            var book = books == null || !_book.HasValue ? null : books.FirstOrDefault(b => b.Code != null && b.Code.Book == _book);
            if (book != null) {
                printableVerseNumber =
                    shortName
                        ? book.ShortName
                        : book.FullName;

                if (_chapter.HasValue) {
                    printableVerseNumber += " " + _chapter;
                    if (_verse.HasValue) {
                        printableVerseNumber += chapterVerseSeparator + _verse;
                    }
                }
            }
            return printableVerseNumber;
        }

        public string ToString(bool shortName) {
            // Only the first selected Bible is used to resolve book names, and the result always
            // uses full names.
            Collection<BibleInfo> selectedBibles = CommonFunctions.GetObjectFromSettingsBucket<Collection<BibleInfo>>("SelectedBibles"); // Leading translation is first
            string chapterVerseSeparator = CommonFunctions.GetObjectFromSettingsBucket<string>("ChapterVerseSeparator");

            if (selectedBibles != null && selectedBibles.Count > 0)
            {
                if (string.IsNullOrEmpty(chapterVerseSeparator))
                {
                    chapterVerseSeparator = ":"; //Default if pref isn't set
                }

                // Any exception from the lookup is swallowed, giving the same empty result as
                // having no Bibles selected.
                try {
                    return ToString(selectedBibles[0].BibleBooks, false, chapterVerseSeparator);
                } catch {}
            }
            return "";
        }

        public VerseText GetVerseText() {
            // The text always comes from the leading translation, whatever Bibles the caller has
            // selected.
            var bibleInfo = BibleInfo.GetLeadingTranslation();
            return BibleManager.ReadVerse(bibleInfo, this);
        }

        /// <summary>
        /// Hashes the fixed-width code, so numbers that are equal under == also hash alike.
        /// </summary>
        public override int GetHashCode() {
            return ToString().GetHashCode();
        }

        public static bool operator ==(VerseNumber lhv, VerseNumber rhv) {
            // This catches both operands being null and the same instance. The casts to object
            // below keep the null checks from re-entering this operator.
            if (ReferenceEquals(lhv, rhv)) {
                return true;
            }

            if ((object) lhv == null || (object) rhv == null) {
                return false;
            }

            // Lifted int? equality treats null as equal to null, so two book-only numbers match
            // when their books match.
            if (lhv != null && rhv != null && lhv.Book == rhv.Book &&
                lhv.Chapter == rhv.Chapter && lhv.Verse == rhv.Verse) {
                return true;
            }

            return false;
        }

        public static bool operator !=(VerseNumber lhv, VerseNumber rhv) {
            return !(lhv == rhv);
        }

        /// <summary>
        /// A lifted comparison involving null is false in both directions, so a level that is null
        /// on either side falls through to the next level. For example, book 1 with no chapter
        /// against book 1 chapter 2 ends in false. A single null operand throws when its Book is
        /// read.
        /// </summary>
        public static bool operator >(VerseNumber lhv, VerseNumber rhv) {
            //If they're the same, then false
            if (lhv == rhv) {
                return false;
            }

            //Book
            if (lhv.Book > rhv.Book) {
                return true;
            }

            if (lhv.Book < rhv.Book) {
                return false;
            }

            //Chapter
            if (lhv.Chapter > rhv.Chapter) {
                return true;
            }

            if (lhv.Chapter < rhv.Chapter) {
                return false;
            }

            //Verse
            if (lhv.Verse > rhv.Verse) {
                return true;
            }

            if (lhv.Verse < rhv.Verse) {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Mirrors the &gt; operator with the comparisons reversed, including the fall-through on
        /// null levels.
        /// </summary>
        public static bool operator <(VerseNumber lhv, VerseNumber rhv) {
            //If they're the same, then false
            if (lhv == rhv) {
                return false;
            }

            // Book
            if (lhv.Book < rhv.Book) {
                return true;
            }

            if (lhv.Book > rhv.Book) {
                return false;
            }

            // Chapter
            if (lhv.Chapter < rhv.Chapter) {
                return true;
            }

            if (lhv.Chapter > rhv.Chapter) {
                return false;
            }

            // Verse
            if (lhv.Verse < rhv.Verse) {
                return true;
            }

            if (lhv.Verse > rhv.Verse) {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Only true equality or a strictly greater level gives true. For example, book 1 with no
        /// chapter against book 1 chapter 2 yields false here, and also false from &lt;=.
        /// </summary>
        public static bool operator >=(VerseNumber lhv, VerseNumber rhv) {
            //If they're the same, then true
            if (lhv == rhv) {
                return true;
            }

            //Book
            if (lhv.Book > rhv.Book) {
                return true;
            }

            if (lhv.Book < rhv.Book) {
                return false;
            }

            //Chapter
            if (lhv.Chapter > rhv.Chapter) {
                return true;
            }

            if (lhv.Chapter < rhv.Chapter) {
                return false;
            }

            //Verse
            if (lhv.Verse > rhv.Verse) {
                return true;
            }

            if (lhv.Verse < rhv.Verse) {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Mirrors &gt;= with the comparisons reversed.
        /// </summary>
        public static bool operator <=(VerseNumber lhv, VerseNumber rhv) {
            //If they're the same, then true
            if (lhv == rhv) {
                return true;
            }

            //Book
            if (lhv.Book < rhv.Book) {
                return true;
            }

            if (lhv.Book > rhv.Book) {
                return false;
            }

            //Chapter
            if (lhv.Chapter < rhv.Chapter) {
                return true;
            }

            if (lhv.Chapter > rhv.Chapter) {
                return false;
            }

            //Verse
            if (lhv.Verse < rhv.Verse) {
                return true;
            }

            if (lhv.Verse > rhv.Verse) {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Compares the fixed-width codes as strings, which matches numeric order while every field
        /// fits in three digits. A chapter code is a prefix of its verses' codes, so it sorts
        /// before them. A null or non-VerseNumber argument gives -1.
        /// </summary>
        public int CompareTo(object obj) {
            var verseNumber = obj as VerseNumber;
            if (verseNumber != null) {
                return ToString().CompareTo(verseNumber.ToString());
            }
            return -1;
        }

        /// <summary>
        /// The comparison with null uses the overloaded operator, which handles null without
        /// recursion.
        /// </summary>
        public override bool Equals(object obj) {
            var number = obj as VerseNumber;
            {
                if (number == null) {
                    return false;
                }

                return Book == number.Book && 
                       Chapter == number.Chapter && 
                       Verse == number.Verse;
            }
        }

        /// <summary>
        /// The typed overload skips the cast; casting to object keeps the null check from invoking
        /// the == operator.
        /// </summary>
        public bool Equals(VerseNumber p) {
            return (object) p != null && Book == p.Book && Chapter == p.Chapter && Verse == p.Verse;
        }
    }
}
