using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Bible.Common;
using Bible.Common.Resource;
using Bible.Data.Common;
using Source.BookData.Data;

namespace Source.BookData
{
    /// <summary>
    /// Describes a book source (a .bk file) and gives access to its chapters.
    /// </summary>
    public class BookInfo : IStudyResource
    {
        #region Private Variables

        /// <summary>
        /// Folder under the application root that holds the .bk files, searched recursively.
        /// </summary>
        internal const string GLOBALBOOKSFOLDER = "Books";

        /// <summary>
        /// Shared list of the installed books; refilled when empty, cleared when a book is saved
        /// or deleted.
        /// </summary>
        private static Collection<BookInfo> _availableBooksCache = new Collection<BookInfo>();

        private ObservableCollection<BookChapter> _chapters;

        #endregion

        #region Properties

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Code { get; set; }
        public string Authors { get; set; }
        public string Publisher { get; set; }
        public string DisplayPath { get; set; }
        public string PublishedDate { get; set; }
        public string Copyright { get; set; }
        public string Language { get; set; }
        public Version Version { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Path of the book file; empty for a book that has not been saved yet.
        /// </summary>
        public string SourcePath { get; private set; }

        /// <summary>
        /// Gets a collection of user-defined properties.
        /// </summary>
        public ExtendedPropertyCollection ExtendedProperties { get; private set; }

        /// <summary>
        /// The chapters in order, read from the file on first use. A chapter added here belongs
        /// to this book.
        /// </summary>
        public ObservableCollection<BookChapter> Chapters
        {
            get
            {
                if (_chapters == null)
                {
                    _chapters = new ChapterCollection(this);
                    if (!string.IsNullOrEmpty(SourcePath) && File.Exists(SourcePath))
                    {
                        BookManager.GetAllChapters(this);
                    }
                }
                return _chapters;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// New books default to the "Book" type and version 1.2.0.0.
        /// </summary>
        public BookInfo()
        {
            Type = "Book";
            Version = new Version(1, 2, 0, 0);
            ExtendedProperties = new ExtendedPropertyCollection();
        }

        public BookInfo(string sourcePath)
            : this()
        {
            SourcePath = sourcePath;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Saves the book details. A new book gets the path &lt;root&gt;\Books\&lt;Code&gt;.bk,
        /// replacing any file of that name, and the file is created.
        /// </summary>
        public void UpdateBookInfo()
        {
            if (string.IsNullOrEmpty(SourcePath))
            {
                SourcePath = Path.Combine(CommonFunctions.GetApplicationRootFolder(), GLOBALBOOKSFOLDER, Code + ".bk");
                if (File.Exists(SourcePath))
                {
                    File.Delete(SourcePath);
                }
            }

            BookManager.SaveBookInfo(this);
            // The next FindAvailableBooks reads the books folder again.
            _availableBooksCache.Clear();
        }

        public override string ToString()
        {
            return Title;
        }

        #endregion

        #region Public Static Functions

        /// <summary>
        /// Finds the books installed under the application folder; never null.
        /// </summary>
        public static Collection<BookInfo> FindAvailableBooks()
        {
            if (_availableBooksCache.Count == 0)
            {
                Collection<string> searchPaths = new Collection<string>();
                searchPaths.Add(Path.Combine(CommonFunctions.GetApplicationRootFolder(), GLOBALBOOKSFOLDER));

                _availableBooksCache = BookManager.FindAvailableBooks(searchPaths);
            }

            return _availableBooksCache;
        }

        /// <summary>
        /// Finds the paragraphs of the chosen books that contain any of the phrases.
        /// </summary>
        public static Collection<ChapterText> Search(BookSearchParameters searchParameters)
        {
            return BookManager.Search(searchParameters);
        }

        /// <summary>
        /// Deletes a book file, given by its full path or by its name in the books folder.
        /// </summary>
        public static void DeleteSourceFile(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                BookInfo source = _availableBooksCache.FirstOrDefault(b => Path.IsPathRooted(name)
                    ? b.SourcePath.Equals(name, StringComparison.CurrentCultureIgnoreCase)
                    : Path.GetFileName(b.SourcePath).Equals(Path.GetFileName(name), StringComparison.CurrentCultureIgnoreCase));

                if (source != null)
                {
                    BookManager.DeleteSourceFile(null, source.SourcePath);
                }
                else if (Path.IsPathRooted(name))
                {
                    BookManager.DeleteSourceFile(null, name);
                }
                else
                {
                    Collection<string> searchPaths = new Collection<string>();
                    searchPaths.Add(Path.Combine(CommonFunctions.GetApplicationRootFolder(), GLOBALBOOKSFOLDER));
                    BookManager.DeleteSourceFile(searchPaths, name);
                }

                _availableBooksCache.Clear();
            }
        }

        #endregion

        #region ChapterCollection

        /// <summary>
        /// Chapters of one book: each chapter added gets the book as its parent.
        /// </summary>
        private class ChapterCollection : ObservableCollection<BookChapter>
        {
            private readonly BookInfo _owner;

            public ChapterCollection(BookInfo owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, BookChapter item)
            {
                item.ParentBook = _owner;
                base.InsertItem(index, item);
            }
        }

        #endregion
    }
}
