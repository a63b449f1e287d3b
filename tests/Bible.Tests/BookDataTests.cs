/*
 * Saves books through BookInfo and BookChapter into the application's Books folder and finds them
 * again by listing. The tests read back chapters and paragraphs, search them, and turn a found
 * paragraph into a BookLocation and back. One test checks that a .bk file which is no database is
 * removed while listing. No shared cleanup runs between tests: each uses its own book code and
 * deletes its file in finally.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Source.BookData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// Books: saved, listed, read back, searched, located and deleted, on .bk files made here.
    /// </summary>
    public class BookDataTests
    {
        private static BookInfo SaveBook(string code, params string[] paragraphs)
        {
            BookInfo book = new BookInfo { Title = "Test book " + code, Code = code, Authors = "Author", Language = "en" };
            // The book's information is saved before its chapter, which is saved on its own with
            // SaveChapterInformation.
            book.UpdateBookInfo();

            BookChapter chapter = new BookChapter { Title = "Chapter one" };
            book.Chapters.Add(chapter);
            // The title comes first, so the paragraphs get sequence numbers from 2.
            chapter.TextItems.Add(new ChapterText { Text = "A title", Type = BookTextType.ParagraphTitleLevel1 });
            foreach (string paragraph in paragraphs)
            {
                chapter.TextItems.Add(new ChapterText { Text = paragraph, Type = BookTextType.ParagraphText });
            }
            chapter.SaveChapterInformation();
            return book;
        }

        private static BookInfo FindBook(string code)
        {
            return BookInfo.FindAvailableBooks().SingleOrDefault(b => b.Code == code);
        }

        [Fact]
        public void BookIsSavedWithChaptersAndReadBack()
        {
            BookInfo saved = SaveBook("TestBookRead", "In the beginning was the word.", "Second paragraph.");
            try
            {
                BookInfo book = FindBook("TestBookRead");
                // The listing builds a new object, so the match is shown by SourcePath.
                Assert.NotSame(saved, book);
                Assert.Equal(saved.SourcePath, book.SourcePath);
                Assert.Equal(Path.Combine(Bible.Common.CommonFunctions.GetApplicationRootFolder(), "Books", "TestBookRead.bk"), book.SourcePath);
                Assert.Equal("Author", book.Authors);

                BookChapter chapter = Assert.Single(book.Chapters);
                Assert.Equal("Chapter one", chapter.Title);
                Assert.Same(book, chapter.ParentBook);
                Assert.Equal(new[] { "A title", "In the beginning was the word.", "Second paragraph." }, chapter.TextItems.Select(t => t.Text));
                // Sequence numbers start at 1 in the order the items were added.
                Assert.Equal(new[] { 1, 2, 3 }, chapter.TextItems.Select(t => t.SequenceNo));
                Assert.Equal(BookTextType.ParagraphTitleLevel1, chapter.TextItems[0].Type);

                // Saved again with one section less, the chapter is rewritten, not added twice.
                chapter.TextItems.RemoveAt(2);
                // After RemoveAt(2) drops "Second paragraph.", index 1 is the first text
                // paragraph; it gets a DataName to check that the field is stored.
                chapter.TextItems[1].DataName = "picture.png";
                chapter.SaveChapterInformation();
                book.UpdateBookInfo();
                BookChapter reread = Assert.Single(FindBook("TestBookRead").Chapters);
                // The same Id and two items show the chapter was rewritten in place.
                Assert.Equal(chapter.Id, reread.Id);
                Assert.Equal(2, reread.TextItems.Count);
                Assert.Equal(new[] { null, "picture.png" }, reread.TextItems.Select(t => t.DataName));
            }
            finally
            {
                BookInfo.DeleteSourceFile(saved.SourcePath);
            }
        }

        [Fact]
        public void SearchFindsParagraphsWithAnyPhraseAndTheirLocationsReadBack()
        {
            BookInfo saved = SaveBook("TestBookSearch", "Love is patient.", "Faith and hope.", "Nothing here.");
            try
            {
                BookSearchParameters parameters = new BookSearchParameters
                {
                    BooksToSearch = new Collection<BookInfo> { FindBook("TestBookSearch") },
                    FindWhat = "love hope"
                };
                // Any of the words matches, regardless of case: "love" and "hope" find two
                // paragraphs and "Nothing here." none.
                Collection<ChapterText> found = BookInfo.Search(parameters);

                Assert.Equal(new[] { "Love is patient.", "Faith and hope." }, found.Select(t => t.Text));
                Assert.Equal("Chapter one", found[0].ParentChapter.Title);

                // A found place, stored as text (as bookmarks do), leads back to the same paragraph.
                BookLocation location = new BookLocation(found[1].ResourceLocation.ToString());
                Assert.True(location == found[1].ResourceLocation);
                // Paragraph 3 is "Faith and hope.", after the title (1) and the love paragraph
                // (2).
                Assert.Equal(3, location.ParagraphNumber);
                Assert.Equal("Faith and hope.", location.GetBookChapter().TextItems.Single(t => t.SequenceNo == location.ParagraphNumber).Text);
                // Book title, chapter title and paragraph number, joined with commas.
                Assert.Equal("Test book TestBookSearch, Chapter one, 3", location.GetReadableLocation(false));
                // In the same chapter, paragraph 2 sorts before 3.
                Assert.True(found[0].ResourceLocation.CompareTo(location) < 0);

                // A phrase of blanks finds nothing (and is no error).
                parameters.FindWhat = "  ";
                Assert.Empty(BookInfo.Search(parameters));
            }
            finally
            {
                BookInfo.DeleteSourceFile(saved.SourcePath);
            }
        }

        [Fact]
        public void AFileThatIsNoDatabaseIsDeletedWhenTheBooksAreListed()
        {
            string broken = Path.Combine(Bible.Common.CommonFunctions.GetApplicationRootFolder(), "Books", "TestBookNoDatabase.bk");
            Directory.CreateDirectory(Path.GetDirectoryName(broken));
            // Plain text under a .bk name; listing must delete it.
            File.WriteAllText(broken, "This file is not a database.");
            BookInfo saved = SaveBook("TestBookIntact", "A paragraph.");
            try
            {
                Assert.NotNull(FindBook("TestBookIntact"));
                Assert.False(File.Exists(broken));
            }
            finally
            {
                BookInfo.DeleteSourceFile(saved.SourcePath);
                // File.Delete does nothing on a missing file, so this cleanup holds whether or not
                // the listing removed it.
                File.Delete(broken);
            }
        }
    }
}
