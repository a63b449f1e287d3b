/*
 * Covers the books store through the entry points the books tools and search page use. These are
 * two importers (a legacy .inf text file and an NPOI-built .xlsx workbook), the chapter editor's
 * save calls, and case-sensitive search. Every test writes a book under a fixed Test code, reads
 * it back with FindBook from a fresh FindAvailableBooks listing, and deletes it in a finally
 * block. The Books collection turns off parallel runs because these tests change one shared list
 * of books. The per-test temp folder holds only input files.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Component.BooksTools.Import;
using NPOI.XSSF.UserModel;
using Source.BookData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// The list of books is shared; these tests run apart from the others that change it.
    /// </summary>
    [CollectionDefinition("Books", DisableParallelization = true)]
    public class BooksCollection
    {
    }

    /// <summary>
    /// Books imported (legacy .inf, Excel workbook), edited and searched as the books tools and the
    /// search page do, then read back through BookInfo.
    /// </summary>
    [Collection("Books")]
    public class BooksTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the Guid
        /// keeps runs from clashing.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "BooksTests" + Guid.NewGuid());

        public BooksTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Deletes the folder and its input files recursively. Imported books are stored
            // elsewhere and are removed by DeleteSourceFile instead.
            Directory.Delete(_folder, true);
        }

        private static BookInfo FindBook(string code)
        {
            // Returns null when no listed book has the code, which the failed-import checks use.
            return BookInfo.FindAvailableBooks().SingleOrDefault(b => b.Code == code);
        }

        /// <summary>
        /// Runs an importer as the import window does and returns its result.
        /// </summary>
        private static ImportFinishedEventArgs Import(IImportProcessor processor, string filePath, string title, string author)
        {
            // The result is read only after ProcessFile returns, so the event must be raised
            // during that call. If it never fires, null is returned.
            ImportFinishedEventArgs finished = null;
            processor.ImportFinished += (sender, e) => finished = e;
            // Every progress step must lie between 0 and 100 inclusive; a failing assertion throws
            // out of ProcessFile.
            processor.ImportStep += (sender, e) => Assert.InRange(e.ProgressPercentage, 0, 100);
            processor.ProcessFile(filePath, title, author);
            return finished;
        }

        private static void AssertTwoChapters(BookInfo book)
        {
            // The shared expectation for both importers: the same content, reached from two file
            // formats. The sequences are compared in order.
            Assert.Equal(new[] { "First chapter", "Second chapter" }, book.Chapters.Select(c => c.Title));
            // A title section followed by two paragraphs; the blank line between paragraphs in the
            // .inf input adds no section.
            Assert.Equal(new[] { "A title", "First paragraph.", "Second paragraph." }, book.Chapters[0].TextItems.Select(t => t.Text));
            Assert.Equal(new[] { BookTextType.ParagraphTitleLevel1, BookTextType.ParagraphText, BookTextType.ParagraphText }, book.Chapters[0].TextItems.Select(t => t.Type));
            // The second chapter holds a single InfoText section.
            Assert.Equal(new[] { BookTextType.InfoText }, book.Chapters[1].TextItems.Select(t => t.Type));
        }

        [Fact]
        public void LegacyFileIsImportedAsABookWithItsChaptersAndSections()
        {
            string filePath = Path.Combine(_folder, "TestLegacyBook.inf");
            // Text before the first [chapter] header is dropped, and "Type=text" lines set a
            // section's type. Plain lines become ParagraphText, as AssertTwoChapters expects.
            File.WriteAllText(filePath, "ignored before the first chapter\r\n[First chapter]\r\nParagraphTitleLevel1=A title\r\nFirst paragraph.\r\n\r\nSecond paragraph.\r\n[Second chapter]\r\nInfoText=Some information\r\n");
            try
            {
                ImportFinishedEventArgs finished = Import(new LegacyImportProcessor(), filePath, "Legacy book", "An author");
                // The importer's message becomes the failure text if the import reports an error.
                Assert.False(finished.IsError, finished.Message);

                // The book's code is the file name without its extension; title and author come
                // from the ProcessFile arguments.
                BookInfo book = FindBook("TestLegacyBook");
                Assert.Equal("Legacy book", book.Title);
                Assert.Equal("An author", book.Authors);
                AssertTwoChapters(book);

                // A file with no chapter is reported as failed and adds no book.
                File.WriteAllText(Path.Combine(_folder, "TestLegacyEmpty.inf"), "no chapter here\r\n");
                Assert.True(Import(new LegacyImportProcessor(), Path.Combine(_folder, "TestLegacyEmpty.inf"), "Empty", "An author").IsError);
                // The failed import must leave no book under that file's name.
                Assert.Null(FindBook("TestLegacyEmpty"));
            }
            finally
            {
                // Only the successful book is deleted, since the empty file never became one.
                BookInfo.DeleteSourceFile("TestLegacyBook");
            }
        }

        [Fact]
        public void WorkbookIsImportedAsABookWithItsDetailsChaptersAndSections()
        {
            string filePath = Path.Combine(_folder, "TestExcelBook.xlsx");
            XSSFWorkbook workbook = new XSSFWorkbook();
            // The first sheet holds name/value detail rows.
            string[][] details = { new[] { "Title", "Excel book" }, new[] { "Authors", "Excel author" }, new[] { "Language", "en" } };
            // Section rows hold chapter, type and text. A repeated chapter name and a blank
            // chapter cell both continue the current chapter, giving three sections in the first.
            // A blank type yields ParagraphText.
            string[][] sections =
            {
                new[] { "First chapter", "ParagraphTitleLevel1", "A title" },
                new[] { "First chapter", "", "First paragraph." },
                new[] { "", "", "Second paragraph." },
                new[] { "Second chapter", "InfoText", "Some information" }
            };
            foreach (string[][] rows in new[] { details, sections })
            {
                // Sheets are created in order, details first and sections second.
                XSSFSheet sheet = (XSSFSheet)workbook.CreateSheet();
                for (int r = 0; r < rows.Length; r++)
                {
                    NPOI.SS.UserModel.IRow row = sheet.CreateRow(r);
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        row.CreateCell(c).SetCellValue(rows[r][c]);
                    }
                }
            }
            // The importer takes a path, so the workbook is written to disk first.
            using (FileStream stream = File.Create(filePath))
            {
                workbook.Write(stream);
            }
            try
            {
                ImportFinishedEventArgs finished = Import(new ExcelImportProcessor(), filePath, string.Empty, string.Empty);
                Assert.False(finished.IsError, finished.Message);

                BookInfo book = FindBook("TestExcelBook");
                Assert.Equal("Excel book", book.Title);
                Assert.Equal("Excel author", book.Authors);
                Assert.Equal("en", book.Language);
                AssertTwoChapters(book);

                // A file that is no workbook is reported as failed.
                File.WriteAllText(Path.Combine(_folder, "TestExcelBad.xlsx"), "no workbook");
                Assert.True(Import(new ExcelImportProcessor(), Path.Combine(_folder, "TestExcelBad.xlsx"), string.Empty, string.Empty).IsError);
                // As with the legacy file, a failed import adds no book.
                Assert.Null(FindBook("TestExcelBad"));
            }
            finally
            {
                BookInfo.DeleteSourceFile("TestExcelBook");
            }
        }

        [Fact]
        public void EditedSectionsAndDetailsAreSavedAndReadBack()
        {
            // UpdateBookInfo stores the book before the chapter is added; SaveChapterInformation
            // then stores the chapter with its two sections.
            BookInfo saved = new BookInfo { Title = "Edited book", Code = "TestEditedBook", Language = "en" };
            saved.UpdateBookInfo();
            BookChapter savedChapter = new BookChapter { Title = "Chapter" };
            saved.Chapters.Add(savedChapter);
            savedChapter.TextItems.Add(new ChapterText { Text = "One", Type = BookTextType.ParagraphText });
            savedChapter.TextItems.Add(new ChapterText { Text = "Two", Type = BookTextType.ParagraphText });
            savedChapter.SaveChapterInformation();
            try
            {
                // As the editor does: move a section up, change a type and a text, add a section,
                // change the book's details, then save the chapter and the book.
                BookInfo book = FindBook("TestEditedBook");
                BookChapter chapter = book.Chapters[0];
                ChapterTextCollection sections = chapter.TextItems;
                ChapterText two = sections[1];
                // A move is a Remove then an Insert at 0; afterwards sections[1] is the former
                // first section, "One".
                sections.Remove(two);
                sections.Insert(0, two);
                two.Type = BookTextType.ParagraphTitleLevel2;
                sections[1].Text = "One, edited";
                sections.Add(new ChapterText { Type = BookTextType.ParagraphText });
                book.Subtitle = "A subtitle";
                // Both saves are needed: the sections go through the chapter, the subtitle only
                // through UpdateBookInfo.
                chapter.SaveChapterInformation();
                book.UpdateBookInfo();

                BookInfo reread = FindBook("TestEditedBook");
                Assert.Equal("A subtitle", reread.Subtitle);
                ChapterTextCollection rereadSections = reread.Chapters.Single().TextItems;
                // The read-back shows the new order, the edited text and the empty section at the
                // end.
                Assert.Equal(new[] { "Two", "One, edited", null }, rereadSections.Select(t => t.Text));
                Assert.Equal(new[] { BookTextType.ParagraphTitleLevel2, BookTextType.ParagraphText, BookTextType.ParagraphText }, rereadSections.Select(t => t.Type));
            }
            finally
            {
                BookInfo.DeleteSourceFile("TestEditedBook");
            }
        }

        [Fact]
        public void CaseSensitiveSearchFindsOnlyTheWordAsWritten()
        {
            // The two paragraphs differ only in the case of "love", which the three searches below
            // tell apart.
            BookInfo saved = new BookInfo { Title = "Searched book", Code = "TestSearchedBook", Language = "en" };
            saved.UpdateBookInfo();
            BookChapter chapter = new BookChapter { Title = "Chapter" };
            saved.Chapters.Add(chapter);
            chapter.TextItems.Add(new ChapterText { Text = "Love is patient.", Type = BookTextType.ParagraphText });
            chapter.TextItems.Add(new ChapterText { Text = "Faith, hope and love.", Type = BookTextType.ParagraphText });
            chapter.SaveChapterInformation();
            try
            {
                // As the search page builds it, with the case box ticked.
                BookSearchParameters parameters = new BookSearchParameters
                {
                    CaseSensitiveSearch = true,
                    BooksToSearch = new Collection<BookInfo> { FindBook("TestSearchedBook") },
                    FindWhat = "Love"
                };
                // Case-sensitive "Love" matches the capitalised first paragraph only.
                Assert.Equal(new[] { "Love is patient." }, BookInfo.Search(parameters).Select(t => t.Text));

                parameters.FindWhat = "LOVE";
                // "LOVE" appears in neither paragraph as written, so nothing matches.
                Assert.Empty(BookInfo.Search(parameters));

                parameters.CaseSensitiveSearch = false;
                // Without case sensitivity, both paragraphs match.
                Assert.Equal(2, BookInfo.Search(parameters).Count);
            }
            finally
            {
                BookInfo.DeleteSourceFile("TestSearchedBook");
            }
        }
    }
}
