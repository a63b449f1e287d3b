/*
 * Stores each book in its own SQL Server Compact file (.bk) with three tables: ResourceInfo holds
 * the book's details, BookChapter holds chapters, and ChapterText holds each chapter's ordered
 * text sections. Callers find books by scanning folders, read details with ReadBookInfo (which may
 * also upgrade or delete the file), load chapters with GetAllChapters and then sections per
 * chapter with ReadChapterSections. Writes replace rows wholesale: SaveBookInfo and
 * SaveBookChapter delete the old rows and insert new ones inside a TransactionScope, so a failure
 * before Complete leaves the file unchanged. Search needs the book's Chapters loaded first,
 * because it links each hit to a chapter from that collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Data;
using Bible.Common.Data;
using Bible.Data.Common;
using Bible.Module.Common;
using System.Data.SqlServerCe;
using System.Transactions;
using System.Text;
using Source.BookData.Properties;

namespace Source.BookData.Data
{
    /// <summary>
    /// Contains methods for operating the SQL based book data format.
    /// </summary>
    /// <internal />
    internal static class BookManager
    {
        #region Source File Operations

        /// <summary>
        /// Gets a list of all availabe <see cref="BookInfo"/> documents from the specified directories.
        /// </summary>
        /// <param name="searchPaths">A list of directories to search.</param>
        /// <returns>A <see cref="Collection"/> containing the book information.</returns>
        internal static Collection<BookInfo> FindAvailableBooks(Collection<string> searchPaths)
        {
            // Always returns a collection, possibly empty; a null searchPaths or folders that do
            // not exist simply add nothing.
            Collection<BookInfo> availableSources = new Collection<BookInfo>();

            if (searchPaths != null)
            {
                foreach (string path in searchPaths)
                {
                    DirectoryInfo directory = new DirectoryInfo(path);
                    if (directory.Exists)
                    {
                        // Searches the folder and every subfolder, so a book nested deeper in a
                        // search path is found too.
                        FileInfo[] files = directory.GetFiles("*.bk", SearchOption.AllDirectories);

                        // Use parallel processing to find and extract information about
                        // available resources in the specified paths
                        var result = from file in files.AsParallel()
                                     select ReadBookInfo(file.FullName);

                        // PLINQ does not keep input order unless AsOrdered is used, so books are
                        // added in no fixed order. An exception thrown inside ReadBookInfo reaches
                        // this loop wrapped in an AggregateException.
                        foreach (var resourceInfo in result)
                        {
                            // ReadBookInfo returns null for files it deleted as unreadable and for
                            // files whose ResourceInfo table has no row; those are left out of the
                            // result.
                            if (resourceInfo != null)
                            {
                                availableSources.Add(resourceInfo);
                            }
                        }
                    }
                }
            }

            return availableSources;
        }

        /// <summary>
        /// Deletes a source/document.
        /// </summary>
        /// <param name="searchPaths">A list of directories to search.</param>
        /// <param name="name">The document's name (if the file is located on the search paths) 
        /// or the full path of the document.</param>
        internal static void DeleteSourceFile(Collection<string> searchPaths, string name)
        {
            // A rooted name is used as a file path only when no search paths are given; with a
            // null searchPaths and a relative name, nothing is deleted.
            if (searchPaths == null && Path.IsPathRooted(name))
            {
                // Use the specified path
                try
                {
                    // Errors while deleting are swallowed, so the caller gets no sign that the
                    // file is still there.
                    File.Delete(name);
                }
                catch { }
            }
            else
            {
                // Use the search paths
                if (searchPaths != null)
                {
                    foreach (string path in searchPaths)
                    {
                        DirectoryInfo directory = new DirectoryInfo(path);
                        if (directory.Exists)
                        {
                            // The name is searched as "name.bk" in the folder and all subfolders,
                            // so the same book in several places is deleted everywhere.
                            FileInfo[] files = directory.GetFiles(string.Format("{0}.bk", name), SearchOption.AllDirectories);

                            foreach (FileInfo file in files)
                            {
                                // Keeps only files whose name is exactly name plus ".bk", ignoring
                                // case, before deleting anything the search pattern returned.
                                if (Path.GetFileName(file.FullName).Equals(
                                    string.Format("{0}.bk", name), StringComparison.OrdinalIgnoreCase))
                                {
                                    try
                                    {
                                        File.Delete(file.FullName);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Book Info Operations

        /// <summary>
        /// Reads book details from a file.
        /// </summary>
        /// <param name="filePath">The path of the file to read.</param>
        /// <param name="upgradeIfOld">If true old book sources will be upgraded if read.</param>
        /// <returns>A <see cref="BookInfo"/> object containing the loaded detail.</returns>
        private static BookInfo ReadBookInfo(string filePath, bool upgradeIfOld = true)
        {
            // Setup the connection string
            string connectionString = SqlCeDataManagerSupport.CreateConnectionString(filePath);
            // Stays null when the table has no row, which is also what the method returns in that
            // case.
            BookInfo bookInfo = null;

            // Setup the query string
            string queryString =
                "SELECT Title, Subtitle, Code, Authors, Publisher, DisplayPath, PublishedDate, Copyright, Language, Version, ExProperties " +
                "FROM ResourceInfo";

            try
            {
                using (SqlCeConnection cn = new SqlCeConnection(connectionString))
                {
                    SqlCeCommand command = new SqlCeCommand(queryString, cn);
                    cn.Open();
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read()) //only 1st row unless file is corrupted
                        {
                            bookInfo = new BookInfo(filePath);
                            bookInfo.Title = SqlCeDataManagerSupport.GetString(reader, "Title");
                            bookInfo.Subtitle = SqlCeDataManagerSupport.GetString(reader, "Subtitle");
                            bookInfo.Code = SqlCeDataManagerSupport.GetString(reader, "Code");
                            bookInfo.Authors = SqlCeDataManagerSupport.GetString(reader, "Authors");
                            bookInfo.Publisher = SqlCeDataManagerSupport.GetString(reader, "Publisher");
                            bookInfo.DisplayPath = SqlCeDataManagerSupport.GetString(reader, "DisplayPath");
                            bookInfo.PublishedDate = SqlCeDataManagerSupport.GetString(reader, "PublishedDate");
                            bookInfo.Copyright = SqlCeDataManagerSupport.GetString(reader, "Copyright");
                            bookInfo.Language = SqlCeDataManagerSupport.GetString(reader, "Language");
                            bookInfo.Version = SqlCeDataManagerSupport.GetVersion(reader, "Version");
                            bookInfo.ExtendedProperties.ParsePropertyString(
                                SqlCeDataManagerSupport.GetString(reader, "ExProperties"));

                            // Callers get an empty string rather than null for a missing language.
                            if (bookInfo.Language == null)
                            {
                                bookInfo.Language = string.Empty;
                            }
                        }
                    }
                    cn.Close();
                }

                // Runs after the connection is closed, because the upgrade opens its own
                // connections. With a null bookInfo it does nothing.
                UpgradeResourceVersion(connectionString, bookInfo);
            }
            catch (SqlCeInvalidDatabaseFormatException)
            {
                // The first time, the file is converted to the current database format and read
                // again with upgradeIfOld false, so it is retried only once. If it still fails to
                // open after that, the file is deleted.
                if (upgradeIfOld)
                {
                    SqlCeDataManagerSupport.UpgradeDatabase(filePath);

                    return ReadBookInfo(filePath, false);
                }
                else
                {
                    // Deleting here drops the file from disk for good; the caller only sees a null
                    // result.
                    File.Delete(filePath);
                    return null;
                }
            }
            catch (SqlCeException ex)
            {
                // Only this error code deletes the file and returns null; any other SQL Server
                // Compact error is wrapped in a SourceReadingException for the caller.
                if (ex.ErrorCode == 26) //invalid database (SQLite's "file is not a database"), probably corrupted
                {
                    File.Delete(filePath);
                    return null;
                }
                else
                {
                    throw new SourceReadingException("Could not read book source.", ex);
                }
            }

            return bookInfo;
        }

        /// <summary>
        /// Saved the specified book details to a resource.
        /// </summary>
        /// <param name="bookInformation">The book information to write.</param>
        /// <returns>The saved book information.</returns>
        internal static BookInfo SaveBookInfo(BookInfo bookInformation)
        {
            // The source path is read from the book details, so a null object would fail there; an
            // empty SourcePath is rejected with ArgumentNullException by the helper.
            if (bookInformation == null)
            {
                throw new ArgumentNullException("bookInformation");
            }

            // Check if the database exist first and if not create a default one.
            CheckDbExistAndCreateConnectionString(bookInformation.SourcePath, true);

            // The delete and the insert commit together only when Complete is reached; an
            // exception before that rolls both back when the scope is disposed.
            using (TransactionScope tran = new TransactionScope())
            {
                string connectionString = SqlCeDataManagerSupport.CreateConnectionString(bookInformation.SourcePath);
                using (SqlCeConnection cn = new SqlCeConnection(connectionString))
                {
                    // Clears every row before inserting, so the table keeps a single row, which is
                    // the one ReadBookInfo reads.
                    string queryString = "DELETE ResourceInfo";
                    SqlCeCommand command = new SqlCeCommand(queryString, cn);
                    cn.Open();
                    command.ExecuteNonQuery();

                    // ResType is not written, so new rows take the column's default of 'Book'.
                    // Title and Code have unique constraints and Title and Code are NOT NULL, so
                    // null values there make the insert fail.
                    command.CommandText =
                    "INSERT INTO ResourceInfo (Title, Subtitle, Code, Authors, Publisher, " +
                    "DisplayPath, PublishedDate, Copyright, Language, Version, ExProperties) " +
                        "VALUES ( @Title, @Subtitle, @Code, @Authors, @Publisher, @DisplayPath, @PublishedDate, " +
                    "@Copyright, @Language, @Version, @ExProperties)";

                    command.Parameters.Clear();
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Title", bookInformation.Title);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Subtitle", bookInformation.Subtitle);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Code", bookInformation.Code);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Authors", bookInformation.Authors);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Publisher", bookInformation.Publisher);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@DisplayPath", bookInformation.DisplayPath);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@PublishedDate", bookInformation.PublishedDate);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Copyright", bookInformation.Copyright);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Language", bookInformation.Language);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Version", bookInformation.Version);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@ExProperties", bookInformation.ExtendedProperties);

                    command.ExecuteNonQuery();
                    tran.Complete();
                    cn.Close();
                }

                // Returns the same object that was passed in; nothing is read back from the file.
                return bookInformation;
            }
        }

        #endregion

        #region Book Chapter Operations

        /// <summary>
        /// Deletes a chapter.
        /// </summary>
        /// <param name="sourcePath">The source path pointing to the book.</param>
        /// <param name="chapterId">The id of the chapter to delete.</param>
        internal static void DeleteBookChapter(string sourcePath, Guid chapterId)
        {
            // Assumes the file exists; unlike SaveBookInfo, no database is created here.
            string connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);

            using (TransactionScope tran = new TransactionScope())
            {
                using (SqlCeConnection cn = new SqlCeConnection(connectionString))
                {
                    // Text rows go first because ChapterText.BookChapterId has a foreign key to
                    // BookChapter.Id; deleting the chapter first would violate it.
                    string queryString = "DELETE ChapterText WHERE BookChapterId=@Id";
                    SqlCeCommand command = new SqlCeCommand(queryString, cn);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Id", chapterId);

                    cn.Open();
                    command.ExecuteNonQuery();

                    command.CommandText = "DELETE BookChapter WHERE Id=@Id";
                    command.ExecuteNonQuery();
                    cn.Close();

                    // Both deletes commit together; an unknown id deletes nothing and still
                    // completes.
                    tran.Complete();
                }
            }
        }

        /// <summary>
        /// Saves a book chapter information.
        /// </summary>
        /// <param name="bookChapter">The book chapter information to save.</param>
        internal static void SaveBookChapter(BookChapter bookChapter)
        {
            if (bookChapter == null)
            {
                throw new ArgumentNullException("bookChapter");
            }

            if (bookChapter.ParentBook == null)
            {
                throw new ArgumentException(
                    "This chapter does not belong to any books. Add it to a book before saving it.");
            }

            // TransactionScopeOption.RequiresNew is required for nested transactions
            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.RequiresNew,
                new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.Serializable
                }))
            {
                // RequiresNew gives this save its own transaction even when a caller has one open,
                // so the chapter is committed or rolled back on its own.
                string connectionString = SqlCeDataManagerSupport.CreateConnectionString(bookChapter.ParentBook.SourcePath);
                using (SqlCeConnection cn = new SqlCeConnection(connectionString))
                {
                    SqlCeCommand command = new SqlCeCommand();
                    // Stays 0 when no row is read, for example when an existing Id has no stored
                    // row yet.
                    int seqNo = 0;

                    command.Connection = cn;
                    cn.Open();

                    // A chapter without an id is treated as new: it gets a fresh Guid and is
                    // placed after every stored chapter. If the stored numbers are 0, 1 and 2,
                    // MAX+1 gives 3.
                    if (bookChapter.Id == Guid.Empty)
                    {
                        bookChapter.Id = Guid.NewGuid();
                        command.CommandText = "SELECT MAX(SequenceNo)+1 as SequenceNo FROM BookChapter";
                    }
                    else
                    {
                        // An existing chapter keeps its stored position, so saving it again does
                        // not reorder the book.
                        command.CommandText = "SELECT SequenceNo FROM BookChapter WHERE Id=@Id";
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@Id", bookChapter.Id);
                    }

                    // The loop keeps the last value read; both queries return at most one row
                    // here.
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            seqNo = SqlCeDataManagerSupport.GetInt32(reader, "SequenceNo");
                        }
                    }

                    // Clears the @Id used by the lookup so the same name can be added again for
                    // the deletes.
                    command.Parameters.Clear();

                    // delete everything first
                    command.CommandText = "DELETE ChapterText WHERE BookChapterId=@Id";
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Id", bookChapter.Id);
                    command.ExecuteNonQuery();

                    // The old chapter row must go before the insert because BookChapter.SequenceNo
                    // and Id are unique; reinserting the same number or id would otherwise
                    // conflict.
                    command.CommandText = "DELETE BookChapter WHERE Id=@Id";
                    command.ExecuteNonQuery();

                    // The chapter is rebuilt from the object in memory, so any stored field not
                    // carried by the object is lost.
                    command.CommandText = "INSERT INTO BookChapter (Id, Title, Subtitle, ChapterSummary, ChapterAuthors, StartingPageNo, SequenceNo) VALUES ( @Id, @Title, @Subtitle, @ChapterSummary, @ChapterAuthors, @StartingPageNo, @SequenceNo)";
                    command.Parameters.Clear();
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Id", bookChapter.Id);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Title", bookChapter.Title);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Subtitle", bookChapter.Subtitle);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@ChapterSummary", bookChapter.ChapterSummary);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@ChapterAuthors", bookChapter.ChapterAuthors);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@StartingPageNo", bookChapter.StartingPageNo);

                    SqlCeDataManagerSupport.AddSqlParameter(command, "@SequenceNo", seqNo);

                    command.ExecuteNonQuery();


                    // Text rows are renumbered from 1 in collection order on every save; three
                    // items get 1, 2 and 3 whatever numbers they had before.
                    command.CommandText = "INSERT INTO ChapterText (Id, Text, SequenceNo, Data, DataName, Type, BookChapterId) VALUES (@Id, @Text, @SequenceNo, @Data, @DataName, @Type, @BookChapterId)";
                    int sequenceno = 0;
                    foreach (ChapterText chapterText in bookChapter.TextItems)
                    {
                        ++sequenceno;
                        command.Parameters.Clear();

                        // New text items get their id here, and the id is written back to the
                        // object so later saves reuse it.
                        if (chapterText.Id.Equals(Guid.Empty))
                        {
                            chapterText.Id = Guid.NewGuid();
                        }

                        SqlCeDataManagerSupport.AddSqlParameter(command, "@Id", chapterText.Id);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@Text", chapterText.Text);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@SequenceNo", sequenceno);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@Data", chapterText.Data);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@DataName", chapterText.DataName);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@Type", (short)chapterText.Type);
                        // The chapter link comes from each item's ParentChapter, not from
                        // bookChapter, so every item's ParentChapter must be set.
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@BookChapterId", chapterText.ParentChapter.Id);

                        command.ExecuteNonQuery();
                    }

                    cn.Close();
                    // Nothing from the deletes or inserts is kept unless this line is reached.
                    tran.Complete(); //commit all changes
                }
            }
        }

        /// <summary>
        /// Gets all the book chapters for the specified book.
        /// </summary>
        /// <param name="book">The book to get chapters for.</param>
        internal static void GetAllChapters(BookInfo book)
        {
            // Book details must have a SourcePath; chapters are read from that file.
            string connectionString = SqlCeDataManagerSupport.CreateConnectionString(book.SourcePath);

            string queryString =
                "SELECT Id, Title, Subtitle, ChapterSummary, ChapterAuthors, StartingPageNo, SequenceNo " +
                "FROM BookChapter ORDER BY SequenceNo ASC";

            try
            {
                using (SqlCeConnection cn = new SqlCeConnection(connectionString))
                {
                    SqlCeCommand command = new SqlCeCommand(queryString, cn);
                    cn.Open();
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        // SequenceNo on the returned chapters is their 0-based position in this
                        // ordered read, not the stored value; stored numbers 3, 7 and 8 become 0,
                        // 1 and 2.
                        int i = 0;
                        while (reader.Read())
                        {
                            BookChapter bookChapter = new BookChapter(SqlCeDataManagerSupport.GetGuid(reader, "Id"));
                            bookChapter.Title = SqlCeDataManagerSupport.GetString(reader, "Title");
                            bookChapter.Subtitle = SqlCeDataManagerSupport.GetString(reader, "Subtitle");
                            bookChapter.ChapterSummary = SqlCeDataManagerSupport.GetString(reader, "ChapterSummary");
                            bookChapter.ChapterAuthors = SqlCeDataManagerSupport.GetString(reader, "ChapterAuthors");
                            bookChapter.StartingPageNo = SqlCeDataManagerSupport.GetInt32(reader, "StartingPageNo");
                            bookChapter.SequenceNo = i;

                            // Chapters are appended to whatever book.Chapters already holds; the
                            // collection is not cleared first.
                            book.Chapters.Add(bookChapter);
                            ++i;
                        }
                    }
                    cn.Close();
                }
            }
            catch (SqlCeException ex)
            {
                // Read errors are wrapped with a localized message from the resource file.
                throw new SourceReadingException(Resources.CouldNotReadBookChaptersError, ex);
            }
        }

        #endregion

        #region Search Chapter Operation

        /// <summary>
        /// Searches for a text within the specified locations.
        /// </summary>
        /// <param name="searchParam">A <see cref="BookSearchParameters"/> object containing 
        /// search parameters for the search operation.</param>
        /// <returns>The result of the search in a <see cref="Collection"/> object.</returns>
        internal static Collection<ChapterText> Search(BookSearchParameters searchParam)
        {
            Collection<ChapterText> findResult = new Collection<ChapterText>();

            // Each book is searched with its own connection, and hits from all books go into one
            // collection in book order.
            foreach (BookInfo resource in searchParam.BooksToSearch)
            {
                string connectionString = SqlCeDataManagerSupport.CreateConnectionString(resource.SourcePath);
                // The search text is split into phrases, and any one phrase matching is enough
                // (the conditions are joined with OR).
                string[] phrases = CsvOperation.ParseString(searchParam.FindWhat);

                using (SqlCeConnection cn = new SqlCeConnection(connectionString))
                {
                    SqlCeCommand command = new SqlCeCommand();
                    StringBuilder sqlWhere = new StringBuilder(
                        @"SELECT CT.Id, CT.Text, CT.SequenceNo, CT.Data, CT.DataName, CT.Type, CT.BookChapterId 
                        FROM ChapterText CT JOIN BookChapter BC ON CT.BookChapterId=BC.Id 
                        WHERE (");

                    // Counts the usable phrases and also names their parameters @0, @1 and so on.
                    int index = 0;
                    Collection<string> wordsToFind = new Collection<string>();
                    foreach (string findWhat in phrases)
                    {
                        // Blank phrases are skipped and add no condition.
                        if (!string.IsNullOrEmpty(findWhat.Trim()))
                        {
                            sqlWhere.AppendFormat("CT.Text LIKE @{0} OR ", index);
                            // The LIKE wildcard characters and * and ? are removed, so the user's
                            // text is matched as plain text inside the %...% added below. "fa*ith"
                            // becomes "faith" and is sent as "%faith%".
                            string whatToFind = findWhat.Trim().Replace("%", "");
                            whatToFind = whatToFind.Replace("*", "");
                            whatToFind = whatToFind.Replace("_", "");
                            whatToFind = whatToFind.Replace("?", "");
                            wordsToFind.Add(whatToFind);
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@" + index.ToString(),
                                string.Format("%{0}%", whatToFind));
                            index++;
                        }
                    }

                    // Skips the book without opening its file when no phrase is left; the using
                    // block still disposes the connection.
                    if (index == 0)
                    {
                        continue; // no phrase to find
                    }
                    // Removes the trailing " OR " (four characters) left after the last phrase,
                    // giving "WHERE (CT.Text LIKE @0 OR CT.Text LIKE @1) ".
                    sqlWhere.Length = sqlWhere.Length - 4;

                    sqlWhere.Append(") ");
                    // Only ordinary paragraph text is searched; the enum value is written into the
                    // SQL as a number. Results come in chapter order, then section order.
                    sqlWhere.AppendFormat("AND CT.Type = {0} ORDER BY BC.SequenceNo ASC, CT.SequenceNo ASC",
                        (int)BookTextType.ParagraphText);

                    command.Connection = cn;
                    command.CommandText = sqlWhere.ToString();
                    cn.Open();
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        ChapterText chapterText = null;

                        while (reader.Read())
                        {
                            // Find matched text parts
                            string text = SqlCeDataManagerSupport.GetString(reader, "Text");
                            // LIKE ignores case; a case-sensitive search keeps the texts that
                            // hold a phrase as it is written.
                            if (searchParam.CaseSensitiveSearch && !wordsToFind.Any(w => text.Contains(w)))
                            {
                                continue;
                            }
                            chapterText = new ChapterText(SqlCeDataManagerSupport.GetGuid(reader, "Id"));

                            // The chapter is taken from the book's loaded Chapters; if they were
                            // not loaded, FirstOrDefault leaves ParentChapter null.
                            chapterText.ParentChapter = resource.Chapters.FirstOrDefault(c =>
                                c.Id.Equals(SqlCeDataManagerSupport.GetGuid(reader, "BookChapterId")));

                            // Store the text
                            chapterText.Text = text;
                            chapterText.Data = SqlCeDataManagerSupport.GetData(reader, "Data");
                            chapterText.DataName = SqlCeDataManagerSupport.GetString(reader, "DataName");
                            chapterText.SequenceNo = SqlCeDataManagerSupport.GetInt32(reader, "SequenceNo");
                            findResult.Add(chapterText);
                        }
                    }
                    cn.Close();
                }
            }

            // Returns an empty collection when no book has a match or no phrase was given.
            return findResult;
        }

        #endregion

        #region Read Book Functions

        /// <summary>
        /// Reads a book chapter containing all sections.
        /// </summary>
        /// <param name="chapter">The chapter to read its sections.</param>
        /// <returns>The <paramref name="chapter"/> with all sections filled.</returns>
        internal static ChapterTextCollection ReadChapterSections(BookChapter chapter)
        {
            // The chapter must belong to a book, since its file path comes from ParentBook.
            string sourcePath = chapter.ParentBook.SourcePath;
            Guid chapterId = chapter.Id;

            string connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
            // A new collection is filled on each call, tied to the chapter passed in.
            ChapterTextCollection sections = new ChapterTextCollection(chapter);

            // Setup the query string
            string queryString =
                "SELECT Id, Text, SequenceNo, Data, DataName, Type " +
                "FROM ChapterText WHERE BookChapterId=@BookChapterId ORDER BY SequenceNo ASC";

            try
            {
                using (SqlCeConnection cn = new SqlCeConnection(connectionString))
                {
                    SqlCeCommand command = new SqlCeCommand(queryString, cn);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@BookChapterId", chapterId);

                    cn.Open();
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ChapterText section = new ChapterText(SqlCeDataManagerSupport.GetGuid(reader, "Id"));
                            section.Text = SqlCeDataManagerSupport.GetString(reader, "Text");
                            section.Data = SqlCeDataManagerSupport.GetData(reader, "Data");
                            section.DataName = SqlCeDataManagerSupport.GetString(reader, "DataName");
                            // The stored smallint is cast straight to the enum; a value with no
                            // named member still becomes a BookTextType value.
                            section.Type = (BookTextType)SqlCeDataManagerSupport.GetInt16(reader, "Type");
                            section.SequenceNo = SqlCeDataManagerSupport.GetInt32(reader, "SequenceNo");

                            sections.Add(section);
                        }
                    }
                    cn.Close();
                }
            }
            catch (SqlCeException ex)
            {
                // As with chapters, read errors are wrapped with a localized resource message.
                throw new SourceReadingException(Resources.CouldNotReadBookChapterSectionsError, ex);
            }

            return sections;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Creates a new database file if it does not exist and creates a 
        /// connection string for the resource 
        /// file.
        /// </summary>
        /// <param name="sourcePath">The path of the file to check.</param>
        /// <param name="createIfNotExist">If true a new database file will be created 
        /// if one with
        /// the specified connection string does not exist.</param>
        /// <returns>The connection string for the source ready for use.</returns>
        private static string CheckDbExistAndCreateConnectionString(string sourcePath, bool createIfNotExist = false)
        {
            // An empty path is rejected with the same exception as a null one.
            if (string.IsNullOrEmpty(sourcePath))
            {
                throw new ArgumentNullException("sourcePath");
            }

            // An existing file is used as it is; its tables are not checked.
            if (!File.Exists(sourcePath))
            {
                if (createIfNotExist)
                {
                    // Creates any missing folders in the path first, since the engine cannot
                    // create the file in a folder that does not exist; existing folders are left
                    // as they are.
                    Directory.CreateDirectory(Path.GetDirectoryName(sourcePath));
                    CreateNewDatabase(SqlCeDataManagerSupport.CreateConnectionString(sourcePath));
                }
            }

            // Returned even when the file is missing and creation was not asked for.
            return SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
        }

        /// <summary>
        /// Creates a new but empty ResourceInfo SQL Compact database.
        /// </summary>
        /// <param name="connectionString">The connection string of the new database.</param>
        private static void CreateNewDatabase(string connectionString)
        {
            // Create a file resource.
            SqlCeEngine engine = new SqlCeEngine(connectionString);
            // Creates the empty file; an error here is not wrapped, unlike errors from the table
            // scripts below.
            engine.CreateDatabase();

            // Scripts run in list order: tables first, then keys and constraints, then indexes,
            // because each constraint needs its table.
            Collection<string> queries = new Collection<string>();

            // Only Title, Code and ResType are NOT NULL; ResType defaults to 'Book', so rows need
            // not supply it.
            queries.Add("CREATE TABLE [ResourceInfo] (\r\n" +
              "  [Title] nvarchar(1000) NOT NULL " + // Title
              " \r\n, [Subtitle] nvarchar(1000) NULL " + // Subtitle
              " \r\n, [Code] nvarchar(50) NOT NULL " + // Code
              " \r\n, [Authors] nvarchar(1000) NULL " + // Authors
              " \r\n, [Publisher] nvarchar(500) NULL " + // Publisher
              " \r\n, [DisplayPath] nvarchar(250) NULL " + // DisplayPath
              " \r\n, [PublishedDate] nvarchar(50) " +
                                                           " NULL " +// PublishedDate
            " \r\n, [Copyright] nvarchar(4000) NULL " + // Copyright
              " \r\n, [Language] nvarchar(20) NULL" + // Language
              " \r\n, [Version] nvarchar(24) NULL " + // Version
              " \r\n, [ExProperties] nvarchar(4000) NULL " + // ExProperties
              " \r\n, [ResType] nvarchar(100) NOT NULL DEFAULT 'Book'" + // ResType
            "\r\n);");

            // SequenceNo is NOT NULL and, through a constraint below, unique, so two chapters
            // cannot share a position.
            queries.Add("CREATE TABLE [BookChapter] (\r\n" +
              "  [Id] uniqueidentifier  NOT NULL \r\n" + // Id
              ", [Title] nvarchar(1000) NOT NULL " + // Title
              " \r\n, [Subtitle] nvarchar(1000) NULL " + // Subtitle
              " \r\n, [ChapterSummary] ntext NULL " + // ChapterSummary
              " \r\n, [ChapterAuthors] nvarchar(1000) NULL " + // ChapterAuthors
              " \r\n, [StartingPageNo] int " + // StartingPageNo
                                              " NULL " +
            " \r\n, [SequenceNo] int " + //SequenceNo
                                              " NOT NULL " +
            "\r\n);");

            // Every text row must name its chapter through BookChapterId; the other fields may be
            // null.
            queries.Add("CREATE TABLE [ChapterText] (\r\n" +
            "  [Id] uniqueidentifier " + //Id
                                              " NOT NULL " +
            " \r\n, [Text] ntext " + // Text
                    " NULL " +
            " \r\n, [SequenceNo] int " + // SequenceNo
                                             " NULL " +
            " \r\n, [Data] image " + // Data
                                       " NULL " +
            " \r\n, [DataName] nvarchar(200) " + // DataName
                                                     " NULL " +
            " \r\n, [Type] smallint " + // Type
                                           " NULL " +
            " \r\n, [BookChapterId] uniqueidentifier " + // BookChapterId
                                                           " NOT NULL " +
            "\r\n);");

            // The BookChapter primary key must exist before the ChapterText foreign key that
            // refers to it.
            queries.Add("ALTER TABLE [BookChapter] ADD CONSTRAINT [PK__BookChapter__00000000000000BD] PRIMARY KEY ([Id]);");
            queries.Add("ALTER TABLE [ChapterText] ADD CONSTRAINT [PK__ChapterText__00000000000000A0] PRIMARY KEY ([Id]);");
            queries.Add("ALTER TABLE [BookChapter] ADD CONSTRAINT [UQ__BookChapter__0000000000000084] UNIQUE NONCLUSTERED ([SequenceNo]);");
            queries.Add("ALTER TABLE [BookChapter] ADD CONSTRAINT [UQ__BookChapter__00000000000000B5] UNIQUE NONCLUSTERED ([Id]);");
            // Title and Code are each unique in ResourceInfo.
            queries.Add("ALTER TABLE [ResourceInfo] ADD CONSTRAINT [UQ__ResourceInfo__000000000000001E] UNIQUE NONCLUSTERED ([Title]);");
            queries.Add("ALTER TABLE [ResourceInfo] ADD CONSTRAINT [UQ__ResourceInfo__000000000000002E] UNIQUE NONCLUSTERED ([Code]);");
            queries.Add("ALTER TABLE [ChapterText] ADD CONSTRAINT [UQ__ChapterText__0000000000000098] UNIQUE NONCLUSTERED ([Id]);");
            // Because of this key, chapter rows can only be deleted after their text rows.
            queries.Add("ALTER TABLE [ChapterText] ADD CONSTRAINT [FK_BookChapter_Id] FOREIGN KEY ([BookChapterId]) REFERENCES [BookChapter] ([Id]);");

            // The same two indexes that UpgradeResourceVersion adds to files at version 1.1.0.0.
            queries.Add("CREATE NONCLUSTERED INDEX IDX_ChapterText_SequenceNo ON ChapterText(SequenceNo);");
            queries.Add("CREATE NONCLUSTERED INDEX IDX_BookChapter_SequenceNo ON BookChapter(SequenceNo);");

            try
            {
                // Any failure in the scripts is reported as a SourceReadingException. The file
                // made by CreateDatabase is left on disk.
                SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, queries);
            }
            catch (Exception ex)
            {
                throw new SourceReadingException("Book source creation error", ex);
            }
        }

        /// <summary>
        /// Upgrades the resource version information in bookInfo.
        /// </summary>
        /// <param name="connectionString">The connection string of the source to upgrade.</param>
        /// <param name="resourceInfo">The resource to upgrade.</param>
        private static void UpgradeResourceVersion(string connectionString, BookInfo resourceInfo)
        {
            try
            {
                // Only from version 1.1.0.0
                if (resourceInfo != null && resourceInfo.Version == new Version("1.1.0.0"))
                {
                    // The version in memory is changed before the queries run; on failure the
                    // handler below sets it again.
                    resourceInfo.Version = new Version("1.2.0.0");

                    // Adds the two SequenceNo indexes and records the new version in the file.
                    Collection<string> queries = new Collection<string>();
                    queries.Add("CREATE NONCLUSTERED INDEX IDX_ChapterText_SequenceNo ON ChapterText(SequenceNo);");
                    queries.Add("CREATE NONCLUSTERED INDEX IDX_BookChapter_SequenceNo ON BookChapter(SequenceNo);");
                    // Update to the latest version
                    queries.Add("UPDATE ResourceInfo SET Version = '1.2.0.0'");

                    SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, queries);
                }
            }
            catch
            {
                try
                {
                    // Mark the database by setting the last revision to 1
                    resourceInfo.Version = new Version("1.1.0.1");

                    Collection<string> queries = new Collection<string>();
                    queries.Add("UPDATE ResourceInfo SET Version = '1.1.0.1'");

                    // If marking the file fails as well, the error is swallowed and reading goes
                    // on.
                    SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, queries);
                }
                catch { }
            }
        }

        /// <summary>
        /// Prepares the specified string to be a valid regular expression search.
        /// </summary>
        /// <param name="findWhat">The search parameter to modify for use with reg ex searches.</param>
        /// <returns>The specified string modified so that it can searched with regular expression.</returns>
        private static string PrepareSelectRegEx(string findWhat)
        {
            findWhat = findWhat.Replace("*", "[\\w\\d]*");
            findWhat = findWhat.Replace("%", "[\\w\\d]*");
            findWhat = findWhat.Replace("?", "\\w?|\\d?");
            findWhat = findWhat.Replace("_", "\\w?|\\d?");

            return findWhat;
        }

        #endregion
    }
}
