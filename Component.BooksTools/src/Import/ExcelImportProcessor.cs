using System;
using System.IO;
using System.Reflection;
using NPOI.SS.UserModel;
using Source.BookData;

namespace Component.BooksTools.Import
{
    /// <summary>
    /// Imports a book from an Excel workbook (.xls or .xlsx), which holds the book's details too.
    /// The first sheet has a row per detail: the name of a BookInfo text property (Title, Subtitle,
    /// Code, Authors, Publisher, DisplayPath, PublishedDate, Copyright, Language) and its value;
    /// the code is the file's name unless given. The second sheet has a row per section: the
    /// chapter's title (a title other than the one before starts a chapter), the BookTextType name
    /// (empty for ParagraphText) and the text.
    /// </summary>
    public class ExcelImportProcessor : IImportProcessor
    {
        public event ImportFinishedEventHandler ImportFinished;
        public event ImportStepEventHandler ImportStep;

        /// <summary>
        /// The title and author are not used: the workbook gives them.
        /// </summary>
        public void ProcessFile(string filePath, string bookTitle, string author)
        {
            try
            {
                BookInfo book = new BookInfo { Code = Path.GetFileNameWithoutExtension(filePath), Language = string.Empty };
                IWorkbook workbook;
                using (FileStream stream = File.OpenRead(filePath))
                {
                    workbook = WorkbookFactory.Create(stream);
                }

                ISheet details = workbook.GetSheetAt(0);
                for (int r = details.FirstRowNum; r <= details.LastRowNum; r++)
                {
                    PropertyInfo property = typeof(BookInfo).GetProperty(GetText(details.GetRow(r), 0));
                    if (property != null && property.PropertyType == typeof(string) && property.CanWrite)
                    {
                        property.SetValue(book, GetText(details.GetRow(r), 1), null);
                    }
                }

                ISheet sections = workbook.GetSheetAt(1);
                BookChapter chapter = null;
                for (int r = sections.FirstRowNum; r <= sections.LastRowNum; r++)
                {
                    IRow row = sections.GetRow(r);
                    string chapterTitle = GetText(row, 0);
                    if (chapterTitle.Length > 0 && (chapter == null || chapter.Title != chapterTitle))
                    {
                        chapter = new BookChapter { Title = chapterTitle };
                        book.Chapters.Add(chapter);
                    }
                    if (chapter != null && GetText(row, 2).Length > 0)
                    {
                        string type = GetText(row, 1);
                        chapter.TextItems.Add(new ChapterText
                        {
                            Text = GetText(row, 2),
                            Type = type.Length == 0 ? BookTextType.ParagraphText : (BookTextType)Enum.Parse(typeof(BookTextType), type)
                        });
                    }
                }

                LegacyImportProcessor.SaveBook(this, book, ImportStep);
                ImportFinished(this, new ImportFinishedEventArgs(string.Format(Properties.Resources.ImportedBookFromText, book.Title, filePath), false));
            }
            catch (Exception e)
            {
                ImportFinished(this, new ImportFinishedEventArgs(string.Format(Properties.Resources.ImportFailedTextError, filePath, e.Message), true));
            }
        }

        /// <summary>
        /// The cell's text, trimmed; empty for a missing row or cell.
        /// </summary>
        private static string GetText(IRow row, int column)
        {
            ICell cell = row == null ? null : row.GetCell(column);
            return cell == null ? string.Empty : cell.ToString().Trim();
        }
    }
}
