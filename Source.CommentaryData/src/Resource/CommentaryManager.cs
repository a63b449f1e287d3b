/*
 * Keeps commentaries as SQL Server Compact database files with the .cm extension. It finds them
 * under search directories, reads and rewrites their single ResourceInfo row, looks up comments by
 * verse range, and adds, replaces or deletes comments. Each method turns a file path into a
 * connection string through SqlCeDataManagerSupport and opens its own connection, so no state is
 * shared between calls. Comment text lives in the Comment table and each place it covers in
 * CommentLocation, joined on CommentId. The reading and writing methods answer an invalid database
 * format by upgrading the file once and calling themselves again with upgradeIfOld set to false.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.IO;
using Source.BibleData;
using Bible.Common.Data;
using System.Data.SqlServerCe;
using Bible.Common.Actions;
using Source.CommentaryData.Properties;
using System.Transactions;
using System.Runtime.InteropServices;
using Bible.Data.Common;
using System.Data;


namespace Source.CommentaryData.Resource
{
    class CommentaryManager
    {
         
        /// <summary>
        /// generates list of all available commentaries in collection of directories
        /// </summary>
        /// <param name="searchPaths"></param>
        /// <returns></returns>
        internal static ObservableCollection<CommentaryInfo> GetAvailalbeCommentaries(Collection<String> searchPaths)
        {
            // Results from every search path go into this one collection; a null searchPaths gives
            // an empty collection, and a directory that does not exist is skipped.
            ObservableCollection<CommentaryInfo> result = new ObservableCollection<CommentaryInfo>();
            if (searchPaths != null)
            {
                foreach (String commentaryPath in searchPaths)
                {
                    DirectoryInfo resourceDirectoryInfo = new DirectoryInfo(commentaryPath);
                    if (resourceDirectoryInfo.Exists)
                    {
                        // The search is recursive, so .cm files in any subdirectory of a search
                        // path are found as well.
                        FileInfo[] fileInfoCollection = resourceDirectoryInfo.GetFiles("*.cm", SearchOption.AllDirectories);
                        
                        // PLINQ reads the files in parallel without AsOrdered, so the order of the
                        // result need not follow fileInfoCollection. The query runs only when the
                        // foreach below enumerates it; an exception thrown by ReadCommentaryInfo
                        // then reaches the caller wrapped in an AggregateException and ends the
                        // whole listing.
                        ParallelQuery<CommentaryInfo> comInfoCollection = fileInfoCollection.AsParallel().Select(x => ReadCommentaryInfo(x.FullName));
                        foreach(CommentaryInfo comInfo in comInfoCollection)
                        {
                            // ReadCommentaryInfo returns null for a file with no ResourceInfo row
                            // and for a file it deleted as not being a database; both are left out
                            // of the list.
                            if (comInfo != null)
                                result.Add(comInfo);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Reads the single ResourceInfo row of a commentary file. Returns null if the table has no
        /// rows, or if the file was deleted because it is not a database.
        /// </summary>
        private static CommentaryInfo ReadCommentaryInfo(String filePath, Boolean upgradeIfOld = true)
        {
            String connectionString = SqlCeDataManagerSupport.CreateConnectionString(filePath);
            
            CommentaryInfo resourceInfo = null;
            // Only the first row is read, since a file is expected to hold one ResourceInfo row,
            // which SaveCommentaryInfo keeps true by deleting before it inserts.
            const String sqlString = @"SELECT Title,Code, Language, Copyright, Language, Version, ExProperties FROM ResourceInfo";
            try
            {
                using(SqlCeConnection dbConnection = new SqlCeConnection(connectionString))
                {
                    SqlCeCommand command = new SqlCeCommand(sqlString, dbConnection);
                    dbConnection.Open();
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        // With no row, resourceInfo stays null and the method returns null.
                        if (reader.Read())
                        {
                            resourceInfo = new CommentaryInfo(filePath);
                            resourceInfo.Title = SqlCeDataManagerSupport.GetString(reader, "Title");
                            resourceInfo.Code = SqlCeDataManagerSupport.GetString(reader, "Code");
                            resourceInfo.Copyright = SqlCeDataManagerSupport.GetString(reader, "Copyright");
                            resourceInfo.Language = SqlCeDataManagerSupport.GetString(reader, "Language");
                            resourceInfo.Version = SqlCeDataManagerSupport.GetVersion(reader, "Version");
                            // ExProperties is parsed into the ExtendedProperties of the new
                            // CommentaryInfo instead of being kept as a string.
                            resourceInfo.ExtendedProperties.ParsePropertyString(SqlCeDataManagerSupport.GetString(reader, "ExProperties"));
                            // A missing language becomes an empty string, so a CommentaryInfo read
                            // from a file never has a null Language.
                            if (resourceInfo.Language == null)
                                resourceInfo.Language = String.Empty;
                        }
                    }
                    dbConnection.Close();
                }
                // Runs after the connection is closed, also when resourceInfo is still null
                // because the table had no row.
                UpgradeResourceVersion(connectionString, resourceInfo);
            }
            catch (SqlCeInvalidDatabaseFormatException sqlcee)
            {
                // This catch sits before the general SqlCeException one, so format errors take the
                // upgrade path. After one upgrade the file is read again with upgradeIfOld false,
                // and a second format error falls to the throw below instead of upgrading in a
                // loop.
                if (upgradeIfOld)
                {
                    SqlCeDataManagerSupport.UpgradeDatabase(filePath);
                    return ReadCommentaryInfo(filePath, false);
                }
                throw new SourceReadingException(Resources.CouldNotReadCommentaryInformationError, sqlcee);
            }
            catch (SqlCeException sqlcee)
            {
                // SQLite's code 26 says the file is not a database; any other engine error, such
                // as a locked file, is reported.
                int SQLITE_NOTADB = 26;
                // Only this error code is handled quietly: the file is removed from disk and null
                // is returned, so GetAvailalbeCommentaries leaves it out. An exception from
                // File.Delete is not caught here.
                if(sqlcee.ErrorCode == SQLITE_NOTADB)
                {
                    File.Delete(filePath);
                    return null;
                }
                else
                    throw new SourceReadingException(Resources.CouldNotReadCommentaryInformationError, sqlcee);
            }
            return resourceInfo;

        }
        /// <summary>
        /// Writes commentaryInformation as the only ResourceInfo row of the file at its SourcePath,
        /// creating the file and its schema first when it is missing, and returns the same object.
        /// It returns null only when the format is still invalid after the single upgrade and
        /// retry; every other exception reaches the caller.
        /// </summary>
        internal static CommentaryInfo SaveCommentaryInfo(CommentaryInfo commentaryInformation, Boolean upgradeIfOld = true)
        {
            if (commentaryInformation == null)
                throw new ArgumentNullException("commentaryInformation");
                        
            // The connection string it returns is not used; the call is there to create a missing
            // file with its tables before the transaction opens.
            EnsureDatabaseExists(commentaryInformation.SourcePath);

            try
            {
                // The delete and the insert share this transaction, so if Complete is not reached
                // both are rolled back and the old row stays.
                using (TransactionScope scope = new TransactionScope())
                {

                    String connectionString = SqlCeDataManagerSupport.CreateConnectionString(commentaryInformation.SourcePath);

                    using (SqlCeConnection dbConnection = new SqlCeConnection(connectionString))
                    {
                        // Removing every row before the insert keeps the table at one row however
                        // often the info is saved.
                        string sql = @"DELETE ResourceInfo";
                        SqlCeCommand command = new SqlCeCommand(sql, dbConnection);
                        dbConnection.Open();
                        command.ExecuteNonQuery();

                        // Description and ResType are not written; ResType takes its default from
                        // the schema.
                        command.CommandText = @"INSERT INTO ResourceInfo (Title, Code, Copyright, Language, Version, ExProperties) VALUES ( @Title, @Code, @Copyright, @Language, @Version,@ExProperties)";
                        command.Parameters.Clear();

                        SqlCeDataManagerSupport.AddSqlParameter(command, "@Title", commentaryInformation.Title);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@Code", commentaryInformation.Code);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@Copyright", commentaryInformation.Copyright);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@Language", commentaryInformation.Language);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@Version", commentaryInformation.Version);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@ExProperties", commentaryInformation.ExtendedProperties);

                        
                        command.ExecuteNonQuery();

                        dbConnection.Close();
                        scope.Complete();
                    }
                    return commentaryInformation;
                }
            }
            catch (SqlCeInvalidDatabaseFormatException)
            {
                if (upgradeIfOld)
                {
                    SqlCeDataManagerSupport.UpgradeDatabase(commentaryInformation.SourcePath);
                    return SaveCommentaryInfo(commentaryInformation, false);
                }
            }
            // Reached only after a format error when a further upgrade is not allowed.
            return null;
        }
        /// <summary>
        /// Deletes a commentary file and swallows every error from File.Delete. With searchPaths
        /// null, name must be a rooted path and only that file is deleted. With searchPaths given,
        /// name is taken as a file name without extension and every name.cm under any search
        /// directory is deleted. With searchPaths null and a relative name nothing happens.
        /// </summary>
        internal static void DeleteSourceFile(Collection<String> searchPaths, String name)
        {
            if(searchPaths == null && Path.IsPathRooted(name))
            {
                try
                {
                    File.Delete(name);
                }
                catch
                { }
            }
            else
            {
                if (searchPaths != null)
                {
                    foreach (String commentaryPath in searchPaths)
                    {
                        DirectoryInfo commentaryDirectoryInfo = new DirectoryInfo(commentaryPath);
                        if (commentaryDirectoryInfo.Exists)
                        {
                            // The pattern is built from name, so wildcard characters in it would
                            // widen the match; the check below keeps only files named exactly name
                            // plus .cm, ignoring case. For name abc* the pattern abc*.cm can find
                            // abcd.cm, which the check then rejects.
                            FileInfo[] fileInfoCollection = commentaryDirectoryInfo.GetFiles(String.Format("{0}.cm", name), SearchOption.AllDirectories);
                            foreach (FileInfo info in fileInfoCollection)
                            {
                                if (Path.GetFileName(info.FullName).Equals(String.Format("{0}.cm", name), StringComparison.OrdinalIgnoreCase))
                                {
                                    try
                                    {
                                        File.Delete(info.FullName);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the comments whose location covers the requested book and chapter and, when a
        /// verse is given, overlaps the verse range. Only VerseFrom's book and chapter are used for
        /// the match. The range is not followed across chapters. Each comment carries all of its places.
        /// </summary>
        internal static Collection<Comment> GetCommentFor(String sourcePath, VerseRange commentLocation, Boolean upgradeIfOld = true)
        {
            if (commentLocation == null)
                throw new ArgumentNullException("commentLocation");
            if ((commentLocation.VerseFrom == null) || (commentLocation.VerseTo == null))
                throw new ArgumentException("VerseRange.VerseFrom or VerseRange.VerseTo is null");

            // Book and chapter must be set at both ends, although only VerseFrom's book and
            // chapter are sent to the query.
            if(commentLocation.VerseFrom.Book == null || commentLocation.VerseFrom.Chapter == null)
                throw new ArgumentException("VerseRange.VerseFrom incorrect location");
            if (commentLocation.VerseTo.Book == null || commentLocation.VerseTo.Chapter == null)
                throw new ArgumentException("VerseRange.VerseFrom incorrect location");

            Collection<Comment> result = new Collection<Comment>();
            String connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);

            String sqlString;
            // With a start verse, rows are matched by book, chapter and verse overlap; without
            // one, every place covering the book and chapter matches.
            if (commentLocation.VerseFrom.Verse != null)
            {
                // The four OR clauses take a stored range that ends inside the request, starts
                // inside it, encloses it, or has no verses at all. For a request of verses 5 to 7,
                // a stored 3 to 6 meets the first, 6 to 10 the second, 1 to 20 the third, and 8 to
                // 9 none. Comparisons with NULL are never true, so a row with a null chapter, or
                // with only one of its verses null, is not returned.
                sqlString = @"SELECT 
cl.FromBook, cl.FromChapter, cl.FromVerse, cl.ToBook, cl.ToChapter, cl.ToVerse, cl.CommentId, c.Text, c.Header 
FROM CommentLocation cl JOIN Comment c ON cl.CommentId = c.CommentId 
WHERE cl.FromBook <= @Book AND cl.ToBook >= @Book AND cl.FromChapter <= @Chapter AND cl.ToChapter >= @Chapter AND 
    ((cl.FromVerse <= @ToVerse and cl.ToVerse <=@ToVerse and cl.ToVerse >= @FromVerse) OR
    (cl.FromVerse >= @FromVerse and cl.ToVerse >=@FromVerse and cl.FromVerse<=@ToVerse)  OR
    (cl.FromVerse <= @FromVerse and cl.ToVerse >=@ToVerse)  OR
    (cl.FromVerse is null and cl.ToVerse is null))
ORDER BY cl.FromBook, cl.FromChapter, cl.FromVerse";
            }
            else
            {
                // Ordering by the start of each place makes the comments come out in the order of
                // their first matching place.
                sqlString = @"SELECT cl.FromBook, cl.FromChapter, cl.FromVerse, cl.ToBook, cl.ToChapter, cl.ToVerse, cl.CommentId, c.Text, c.Header FROM CommentLocation cl JOIN Comment c ON cl.CommentId = c.CommentId WHERE cl.FromBook <= @Book AND cl.ToBook >= @Book AND cl.FromChapter <= @Chapter AND cl.ToChapter >= @Chapter ORDER BY cl.FromBook, cl.FromChapter, cl.FromVerse";
            }
            try
            {
                using (SqlCeConnection dbConnection = new SqlCeConnection(connectionString))
                {
                    SqlCeCommand command = new SqlCeCommand(sqlString, dbConnection);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Book", commentLocation.VerseFrom.Book);
                    SqlCeDataManagerSupport.AddSqlParameter(command, "@Chapter", commentLocation.VerseFrom.Chapter);
                    if (commentLocation.VerseFrom.Verse != null)
                    {
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@FromVerse", commentLocation.VerseFrom.Verse);
                        // A missing end verse makes the request a single verse: for a start of
                        // verse 5, @ToVerse is 5 as well.
                        if (commentLocation.VerseTo.Verse != null)
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@ToVerse", commentLocation.VerseTo.Verse);
                        else
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@ToVerse", commentLocation.VerseFrom.Verse);
                    }
                    // The stopwatch spans opening the connection, both queries and closing it; the
                    // result is sent as a timing message below.
                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    sw.Start();
                    dbConnection.Open();
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        Comment comment = null;
                        Guid prevGuid = Guid.Empty;
                        while (reader.Read())
                        {
                            // Rows with the same CommentId are folded into one Comment, also when
                            // rows of other comments lie between them. Text and header are taken
                            // from the first of those rows.
                            Guid commentGuid = SqlCeDataManagerSupport.GetGuid(reader, "CommentId");
                            // prevGuid skips the list scan for consecutive rows of one comment,
                            // and the Any check catches a comment seen earlier in the results, at
                            // a cost that grows with the number of comments found.
                            if(prevGuid != commentGuid && !result.Any(c => c.CommentId == commentGuid))
                            {
                                prevGuid = commentGuid;
                                comment = new Comment();
                                comment.CommentId = commentGuid;
                                result.Add(comment);

                                comment.CommentText = SqlCeDataManagerSupport.GetString(reader, "Text");
                                comment.CommentTitle = SqlCeDataManagerSupport.GetString(reader, "Header");
                            }
                        }
                    }
                    // Each comment carries all of its places, also those outside the requested
                    // range, so that a comment saved back keeps them.
                    command = new SqlCeCommand(@"SELECT FromBook, FromChapter, FromVerse, ToBook, ToChapter, ToVerse FROM CommentLocation WHERE CommentId = @CommentId ORDER BY FromBook, FromChapter, FromVerse", dbConnection);
                    // The reader of the first query is already disposed here, so the same open
                    // connection can run this query once for each comment.
                    foreach (Comment comment in result)
                    {
                        command.Parameters.Clear();
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@CommentId", comment.CommentId);
                        // Location is replaced rather than added to, so a comment's places come
                        // only from this query, ordered by their start.
                        comment.Location = new VerseRangeCollection();
                        using (SqlCeDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Null columns stay null in the VerseNumber, as a place covering a
                                // whole chapter has no verses.
                                VerseNumber verseFrom = new VerseNumber(SqlCeDataManagerSupport.GetNullableInt32(reader, "FromBook"), SqlCeDataManagerSupport.GetNullableInt32(reader, "FromChapter"), SqlCeDataManagerSupport.GetNullableInt32(reader, "FromVerse"));
                                VerseNumber verseTo = new VerseNumber(SqlCeDataManagerSupport.GetNullableInt32(reader, "ToBook"), SqlCeDataManagerSupport.GetNullableInt32(reader, "ToChapter"), SqlCeDataManagerSupport.GetNullableInt32(reader, "ToVerse"));
                                comment.Location.Add(new VerseRange(verseFrom, verseTo));
                            }
                        }
                    }
                    dbConnection.Close();
                    sw.Stop();
                    // Minutes, seconds and milliseconds are written without padding: an elapsed
                    // time of 1.005 seconds gives 0:0:1:5.
                    MessengerInfoMessage.SendMessage("CommentaryData", new InfoMessageEventArgs(String.Format("Comment read time time: 0:{0}:{1}:{2}", sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds), MessageType.TImeMeasuring));
                }

            }
            catch (SqlCeInvalidDatabaseFormatException)
            {
                // After one upgrade the query runs again; if the format is still invalid the
                // method returns null rather than an empty collection, so callers have to handle
                // both.
                if (upgradeIfOld)
                {
                    SqlCeDataManagerSupport.UpgradeDatabase(sourcePath);
                    return GetCommentFor(sourcePath, commentLocation, false);
                }
                return null;
            }
            return result;
        }
        /// <summary>
        /// Saves one comment in a single transaction. A comment with an empty CommentId gets a new
        /// Guid written back into the object; any other is deleted by id with its places and
        /// inserted again under the same id, so an id not yet in the file is simply inserted. The
        /// whole of comment.Location replaces the stored places.
        /// </summary>
        internal static void AddOrUpdateComment(String sourcePath, Comment comment, Boolean upgradeIfOld = true)
        {
            // Both checks run before any database work, so invalid input leaves the file
            // unchanged.
            if(comment.Location == null || comment.Location.Count == 0)
                throw new ArgumentException(Resources.CommentLocationNotDefinedError);
            if (String.IsNullOrEmpty(comment.CommentText))
                throw new ArgumentException(Resources.CommentTextNotDefinedError);

            try
            {
                String connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
                using (TransactionScope scope = new TransactionScope())
                {

                    using (SqlCeConnection dbConnection = new SqlCeConnection(connectionString))
                    {
                        // One command serves every statement; its parameters are cleared before
                        // each new set because the names @1 to @7 are reused with other meanings.
                        SqlCeCommand command = new SqlCeCommand();
                        command.Connection = dbConnection;
                        dbConnection.Open();

                        // delete current comment if it exists
                        if (comment.CommentId == Guid.Empty)
                        {
                            comment.CommentId = Guid.NewGuid();
                        }
                        else
                        {
                            command.Parameters.Clear();
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@1", comment.CommentId);
                            command.CommandText = @"DELETE CommentLocation WHERE CommentId = @1";
                            command.ExecuteNonQuery();

                            command.CommandText = @"DELETE Comment WHERE CommentId = @1";
                            command.ExecuteNonQuery();
                        }

                        // The comment row is inserted before its location rows so that the foreign
                        // key on CommentLocation finds it.
                        command.CommandText = @"INSERT INTO Comment (CommentId, Text, Header) VALUES ( @1, @2, @3)";
                        command.Parameters.Clear();

                        SqlCeDataManagerSupport.AddSqlParameter(command, "@1", comment.CommentId);
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@2", comment.CommentText);
                        // A null or empty title is stored as an empty string.
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@3", String.IsNullOrEmpty(comment.CommentTitle) ? "" : comment.CommentTitle);
                        command.ExecuteNonQuery();

                        command.CommandText = @"INSERT INTO CommentLocation (FromBook, FromChapter, FromVerse, ToBook, ToChapter, ToVerse, CommentId) VALUES ( @1, @2, @3, @4, @5, @6, @7)";

                        // One CommentLocation row is written for each range, every one carrying
                        // the comment's id as @7.
                        foreach(VerseRange vr in comment.Location)
                        {
                            command.Parameters.Clear();
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@1", vr.VerseFrom.Book);
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@2", vr.VerseFrom.Chapter);
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@3", vr.VerseFrom.Verse);
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@4", vr.VerseTo.Book);
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@5", vr.VerseTo.Chapter);
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@6", vr.VerseTo.Verse);
                            SqlCeDataManagerSupport.AddSqlParameter(command, "@7", comment.CommentId);

                            command.ExecuteNonQuery();
                        }


                        dbConnection.Close();
                    }
                    // Leaving the scope without Complete rolls back the deletes and inserts
                    // together, so a failure midway keeps the old comment.
                    scope.Complete();
                }
            }
            catch (SqlCeInvalidDatabaseFormatException)
            {
                // A second format error after the upgrade is swallowed, and the method returns
                // without having saved.
                if (upgradeIfOld)
                {
                    SqlCeDataManagerSupport.UpgradeDatabase(sourcePath);
                    AddOrUpdateComment(sourcePath, comment, false);
                }
            }
        }


        /// <summary>
        /// RUNS WITHOUT TRANSACTION !!!!!!!!
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="comments"></param>
        /// <param name="upgradeIfOld"></param>
        internal static void AddNewCommentaryEntries(String sourcePath, Collection<Comment> comments, Boolean upgradeIfOld = true)
        {
            // Replaces the whole content of the file with comments. All of them are checked and
            // given fresh ids first; then every stored comment and place is deleted and the new
            // rows are inserted through three separate calls. Each CommentId is overwritten, also
            // one that was already set.
            if (comments == null)
                throw new ArgumentNullException("comments");

            try
            {
                String connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);

                // Each inner collection is the parameter set of one INSERT;
                // commentLocationsParameters gets one set for every range of every comment.
                Collection<Collection<SqlCeParameter>> commentsParametrs = new Collection<Collection<SqlCeParameter>>();
                Collection<Collection<SqlCeParameter>> commentLocationsParameters = new Collection<Collection<SqlCeParameter>>();

                foreach (var comment in comments)
                {
                    // An invalid comment anywhere in the list throws here, before the deletes run,
                    // so the file keeps its old content.
                    if (comment.Location == null || comment.Location.Count == 0)
                        throw new ArgumentException(Resources.CommentLocationNotDefinedError + "\r\n" + comment.Location);
                    if (String.IsNullOrEmpty(comment.CommentText))
                        throw new ArgumentException(Resources.CommentTextNotDefinedError + "\r\n" + comment.Location.ToString());


                    String commentTitle = String.IsNullOrEmpty(comment.CommentTitle) ? "" : comment.CommentTitle;
                    comment.CommentId = Guid.NewGuid();

                    Collection<SqlCeParameter> commentParameters = new Collection<SqlCeParameter>();
                    commentsParametrs.Add(commentParameters);
                    // Parameter sizes follow the values: the text size is its length, so an empty
                    // title gets size 0.
                    commentParameters.Add(new SqlCeParameter("@1", SqlDbType.UniqueIdentifier, 32) {Value = comment.CommentId});
                    commentParameters.Add(new SqlCeParameter("@2", SqlDbType.NText, comment.CommentText.Length){Value = comment.CommentText});
                    commentParameters.Add(new SqlCeParameter("@3", SqlDbType.NText, commentTitle.Length){Value = commentTitle});


                    foreach (var vr in comment.Location)
                    {
                        Collection<SqlCeParameter> commentLocationParameters = new Collection<SqlCeParameter>();
                        commentLocationsParameters.Add(commentLocationParameters);
                        // FromBook is passed as it is, matching its NOT NULL column; the other
                        // parts of a place become DBNull when missing.
                        commentLocationParameters.Add(new SqlCeParameter("@1", SqlDbType.Int, 16) { Value = vr.VerseFrom.Book });
                        if(vr.VerseFrom.Chapter != null)
                            commentLocationParameters.Add(new SqlCeParameter("@2", SqlDbType.Int, 16) { Value = vr.VerseFrom.Chapter });
                        else
                            commentLocationParameters.Add(new SqlCeParameter("@2", SqlDbType.Int, 16) { Value = System.DBNull.Value});

                        if (vr.VerseFrom.Verse != null)
                            commentLocationParameters.Add(new SqlCeParameter("@3", SqlDbType.Int, 16) { Value = vr.VerseFrom.Verse });
                        else
                            commentLocationParameters.Add(new SqlCeParameter("@3", SqlDbType.Int, 16) { Value = System.DBNull.Value });

                        // A null VerseTo gives DBNull for all three end columns.
                        if (vr.VerseTo != null && vr.VerseTo.Book != null)
                            commentLocationParameters.Add(new SqlCeParameter("@4", SqlDbType.Int, 16) { Value = vr.VerseTo.Book });
                        else
                            commentLocationParameters.Add(new SqlCeParameter("@4", SqlDbType.Int, 16) { Value = System.DBNull.Value });

                        if (vr.VerseTo != null && vr.VerseTo.Chapter != null)
                            commentLocationParameters.Add(new SqlCeParameter("@5", SqlDbType.Int, 16) { Value = vr.VerseTo.Chapter });
                        else
                            commentLocationParameters.Add(new SqlCeParameter("@5", SqlDbType.Int, 16) { Value = System.DBNull.Value });

                        if (vr.VerseTo != null && vr.VerseTo.Verse != null)
                            commentLocationParameters.Add(new SqlCeParameter("@6", SqlDbType.Int, 16) { Value = vr.VerseTo.Verse });
                        else
                            commentLocationParameters.Add(new SqlCeParameter("@6", SqlDbType.Int, 16) { Value = System.DBNull.Value });

                        commentLocationParameters.Add(new SqlCeParameter("@7", SqlDbType.UniqueIdentifier, 32) { Value = comment.CommentId});

                    }
                }
               
                Collection<String> commands = new Collection<string>();
                // Only once every comment has passed the checks above is the old content deleted.
                // Location rows are deleted before comments because of the foreign key.
                commands.Add(@"DELETE CommentLocation");
                commands.Add(@"DELETE Comment"); 
                SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, commands);

                // Comments are inserted before their places so that the foreign key on
                // CommentLocation finds every CommentId.
                String commentSql = @"INSERT INTO Comment (CommentId, Text, Header) VALUES ( @1, @2, @3)";                
                SqlCeDataManagerSupport.RunNonQuerySQLs(connectionString, commentSql, commentsParametrs);
                

                String commentLocationSql = @"INSERT INTO CommentLocation (FromBook, FromChapter, FromVerse, ToBook, ToChapter, ToVerse, CommentId) VALUES ( @1, @2, @3, @4, @5, @6, @7)";
                SqlCeDataManagerSupport.RunNonQuerySQLs(connectionString, commentLocationSql, commentLocationsParameters);
                
            }
            catch (SqlCeInvalidDatabaseFormatException)
            {
                // The retry after the upgrade builds the parameter sets again, so every comment
                // gets yet another new id; a second format error is swallowed.
                if (upgradeIfOld)
                {
                    SqlCeDataManagerSupport.UpgradeDatabase(sourcePath);
                    AddNewCommentaryEntries(sourcePath, comments, false);
                }
            }
        }
        /// <summary>
        /// Removes a comment and all its places in one transaction, places first because of the
        /// foreign key. An id that is not in the file deletes nothing and raises no error. A format
        /// error is handled by one upgrade and retry, and a second one is swallowed.
        /// </summary>
        internal static void DeleteComment(String sourcePath, Guid commentId, Boolean upgradeIfOld = true)
        {
            // Guid.Empty is refused; AddOrUpdateComment treats that value as a comment that has
            // never been saved.
            if (commentId == Guid.Empty)
                throw new ArgumentNullException("commentId");

            String connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
            try
            {
                using (TransactionScope scope = new TransactionScope())
                {

                    using (SqlCeConnection dbConnection = new SqlCeConnection(connectionString))
                    {
                        SqlCeCommand command = new SqlCeCommand();
                        command.Connection = dbConnection;
                        dbConnection.Open();

                        command.Parameters.Clear();
                        SqlCeDataManagerSupport.AddSqlParameter(command, "@1", commentId);
                        command.CommandText = @"DELETE CommentLocation WHERE CommentId = @1";
                        command.ExecuteNonQuery();

                        command.CommandText = @"DELETE Comment WHERE CommentId = @1";
                        command.ExecuteNonQuery();
                        dbConnection.Close();
                    }
                    scope.Complete();
                }
            }
            catch (SqlCeInvalidDatabaseFormatException)
            {
                if (upgradeIfOld)
                {
                    SqlCeDataManagerSupport.UpgradeDatabase(sourcePath);
                    DeleteComment(sourcePath, commentId, false);
                }
            }
        }

        #region private support type methods

        /// <summary>
        /// Throws for an empty path. When the file is missing it creates the directory and a new
        /// database with the full schema; in every case it returns the connection string. An
        /// existing file is left as it is, whatever it contains.
        /// </summary>
        private static String EnsureDatabaseExists(String sourcePath)
        {
            if (String.IsNullOrEmpty(sourcePath))
                throw new ArgumentNullException("sourcePath");

            // Directory.CreateDirectory does nothing for a directory that already exists, so only
            // this file test decides whether the schema is built.
            if (!File.Exists(sourcePath))
            {
                // according to document explaining CreateDatabase() we need to create directory first
                Directory.CreateDirectory(Path.GetDirectoryName(sourcePath));
                CreateNewDatabase(SqlCeDataManagerSupport.CreateConnectionString(sourcePath));
            }
            return SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
        }

        /// <summary>
        /// Creates the database file through SqlCeEngine, then builds the schema by running the
        /// statements below in the order they are added.
        /// </summary>
        private static void CreateNewDatabase(String connectionString)
        {
            

            // CreateDatabase is outside the try, so its errors reach the caller without being
            // wrapped.
            SqlCeEngine engine = new SqlCeEngine(connectionString);
            engine.CreateDatabase();

            Collection<String> commands = new Collection<String>();
            // ResourceInfo holds the info row that ReadCommentaryInfo reads and SaveCommentaryInfo
            // writes; Description is not used by this class, and ResType is filled by its default.
            commands.Add(@"CREATE TABLE [ResourceInfo] 
(
  [Title] nvarchar(500) NULL  
, [Code] nvarchar(100) NULL
, [Description] nvarchar(4000) NULL

, [Copyright] nvarchar(4000) NULL  
, [Language] nvarchar(20) NULL
, [Version] nvarchar(24) NULL  
, [ExProperties] nvarchar(4000) NULL    
, [ResType] nvarchar(100) NOT NULL DEFAULT 'Commentary'
);");
            commands.Add(@"CREATE TABLE [Comment] 
(
  [CommentId] uniqueidentifier  NOT NULL  
, [Text] ntext NULL  
, [Header] ntext NULL  
);");
            // FromBook and ToBook are NOT NULL while chapters and verses may be null, which lets a
            // place cover a whole chapter or a whole book.
            commands.Add(@"CREATE TABLE [CommentLocation] 
(
  [CommentId] uniqueidentifier NOT NULL  
, [FromBook] int NOT NULL  
, [FromChapter] int NULL  
, [FromVerse] int NULL  
, [ToBook] int NOT NULL  
, [ToChapter] int NULL  
, [ToVerse] int NULL  
);");
            // The tables must exist before these constraints, and Comment's primary key must exist
            // before the foreign key that refers to it.
            commands.Add(@"ALTER TABLE [Comment] ADD CONSTRAINT [PK__Comment__CommentId] PRIMARY KEY ([CommentId]);");
            commands.Add(@"ALTER TABLE [CommentLocation] ADD CONSTRAINT [FK_CommentLocation_CommentId] FOREIGN KEY ([CommentId]) REFERENCES [Comment] ([CommentId]);");
            // Both indexes follow the book, chapter, verse order used by the WHERE and ORDER BY
            // clauses of GetCommentFor.
            commands.Add(@"CREATE NONCLUSTERED INDEX IDX_CommentLocation_FromLocation ON CommentLocation(FromBook, FromChapter, FromVerse);");
            commands.Add(@"CREATE NONCLUSTERED INDEX IDX_CommentLocation_ToLocation ON CommentLocation(ToBook, ToChapter, ToVerse);");


            try
            {
                SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, commands);
            }
            catch (Exception e)
            {
                // Any error while building the schema is wrapped in a SourceReadingException, with
                // the original exception kept as the inner one.
                throw new SourceReadingException("Commentary source creation error", e);
            }
        }

        /// <summary>
        /// ReadCommentaryInfo calls this after every read that reaches it, with resourceInfo null
        /// when the table had no row; the body is empty, so the call changes nothing.
        /// </summary>
        private static void UpgradeResourceVersion(String connectionString, CommentaryInfo resourceInfo)
        {
        }

        #endregion

    }
}
