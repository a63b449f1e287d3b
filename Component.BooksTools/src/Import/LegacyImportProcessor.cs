using System;
using System.IO;
using Source.BookData;

namespace Component.BooksTools.Import
{
    /// <summary>
    /// Imports a book from a legacy .inf file; the book's code is the file's name, its title and
    /// authors are given. A line "[title]" starts a chapter, and the lines after it are the
    /// chapter's sections in order: "Type=text" for a section of that BookTextType (e.g.
    /// "ParagraphTitleLevel1=The title"), any other line a paragraph. Blank lines, and lines
    /// before the first chapter, are skipped.
    /// </summary>
    public class LegacyImportProcessor : IImportProcessor
    {
        public event ImportFinishedEventHandler ImportFinished;
        public event ImportStepEventHandler ImportStep;

        public void ProcessFile(string filePath, string bookTitle, string author)
        {
            try
            {
                BookInfo book = new BookInfo { Title = bookTitle, Authors = author, Code = Path.GetFileNameWithoutExtension(filePath), Language = string.Empty };
                BookChapter chapter = null;
                foreach (string fileLine in File.ReadAllText(filePath).Replace("\r", "").Split('\n'))
                {
                    string line = fileLine.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        chapter = new BookChapter { Title = line.Substring(1, line.Length - 2).Trim() };
                        book.Chapters.Add(chapter);
                    }
                    else if (line.Length > 0 && chapter != null)
                    {
                        ChapterText section = new ChapterText { Text = line, Type = BookTextType.ParagraphText };
                        int separator = line.IndexOf('=');
                        if (separator > 0 && Enum.IsDefined(typeof(BookTextType), line.Substring(0, separator)))
                        {
                            section.Type = (BookTextType)Enum.Parse(typeof(BookTextType), line.Substring(0, separator));
                            section.Text = line.Substring(separator + 1).Trim();
                        }
                        chapter.TextItems.Add(section);
                    }
                }

                SaveBook(this, book, ImportStep);
                ImportFinished(this, new ImportFinishedEventArgs(string.Format(Properties.Resources.ImportedBookFromText, book.Title, filePath), false));
            }
            catch (Exception e)
            {
                ImportFinished(this, new ImportFinishedEventArgs(string.Format(Properties.Resources.ImportFailedTextError, filePath, e.Message), true));
            }
        }

        /// <summary>
        /// Saves a new book and then its chapters, one import step each; a book without chapters
        /// is not saved.
        /// </summary>
        internal static void SaveBook(object sender, BookInfo book, ImportStepEventHandler importStep)
        {
            if (book.Chapters.Count == 0)
            {
                throw new InvalidDataException(Properties.Resources.NoChaptersFoundError);
            }

            book.UpdateBookInfo();
            for (int i = 0; i < book.Chapters.Count; i++)
            {
                book.Chapters[i].SaveChapterInformation();
                if (importStep != null)
                {
                    importStep(sender, new ImportStepEventArgs(book.Chapters[i].Title, (i + 1) * 100.0 / book.Chapters.Count, false));
                }
            }
        }
    }
}
