/*
 * Stores bookmark groups and bookmarks in a per-user SQL Server Compact database file under the
 * local settings folder. Every method that touches the database builds its connection string
 * through CreateLocalConnectionString, which first creates the folders and the schema if the file
 * is missing. Reads load root or child groups and fill each group's Children through a second
 * query per group. Writes run inside a TransactionScope so the statements of one call are
 * committed together. Empty optional values are written as NULL, and NULL columns read back as
 * null.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Text;
using System.Collections.ObjectModel;
using Bible.Common.Actions;
using Bible.Common.Data;
using Bible.Data.Common;
using System.Transactions;
using Bible.Common;

namespace Component.Bookmarks.Data
{
    public class BookmarksManager
    {
        /// <summary>
        /// File name of the bookmark database, combined with the local settings folder and the
        /// bookmarks folder of BookmarkGroup.
        /// </summary>
        private const string BOOKMARKSFILENAME = "Bookmarks.bkm";
  
        private static Collection<Bookmark> GetBookmarksForLocation(string location, int type)
        {
            return new Collection<Bookmark>();
        }

        /// <summary>
        /// Returns the top-level groups, those with no parent.
        /// </summary>
        public static ObservableCollection<BookmarkGroup> GetBookmarkGroups()
        {
            return GetBookmarkGroups(null);
        }

        /// <summary>
        /// Both null and Guid.Empty select the root groups, whose ParentGroupId is NULL; any other
        /// value selects that group's direct children. Child groups are not loaded recursively, so
        /// a caller walks the tree by calling again with each GroupId. Any exception stops the read
        /// and returns the groups gathered so far, possibly none, without reporting the error.
        /// </summary>
        public static ObservableCollection<BookmarkGroup> GetBookmarkGroups(Guid? parentId)
        {
            var groups = new ObservableCollection<BookmarkGroup>();
            var conn = CreateLocalConnectionString();

            try
            {
                using (var databaseConnection = new SqlCeConnection(conn))
                {
                    var command = new SqlCeCommand();
                    command.Connection = databaseConnection;
                    
                    if (parentId == null || parentId == Guid.Empty)
                    {
                        command.CommandText = "SELECT GroupId, ParentGroupId, Name, ImageLocation FROM BookmarkGroup WHERE ParentGroupId is null";
                    }
                    else
                    {
                        command.CommandText = "SELECT GroupId, ParentGroupId, Name, ImageLocation FROM BookmarkGroup WHERE ParentGroupId=@ParentGroupId";
                        command.Parameters.AddWithValue("@ParentGroupId", parentId);
                    }

                    databaseConnection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var bg = new BookmarkGroup();
                            bg.GroupId = reader.GetGuid(0);

                            // ParentGroupId is read only for child queries, since root rows hold
                            // NULL there and GetGuid would throw on it; root groups get no
                            // ParentGroupId assigned.
                            if (parentId != null && parentId != Guid.Empty)
                            {
                                bg.ParentGroupId = reader.GetGuid(1);
                            }

                            bg.Name = reader.GetString(2);
                            // A NULL ImageLocation is passed on as null.
                            bg.CreateBookmarkImage(reader.GetValue(3) == DBNull.Value ? null :
                                reader.GetString(3), false);
                            // Get bookmarks

                            GetBookmarksForGroup(ref bg);

                            // Each group is added after its bookmarks are loaded, so a failure
                            // while reading bookmarks still adds the group with whatever bookmarks
                            // were read.
                            groups.Add(bg);
                        }
                    }

                    databaseConnection.Close();
                }
            }
            catch
            {
                return groups;
            }

            return groups;
        }

        /// <summary>
        /// Appends every bookmark row whose BookmarkGroupId equals the group's id to group.Children
        /// and sets each bookmark's Parent to the group, so later saves can read Parent.GroupId.
        /// Each call opens its own connection while the caller's reader is still open. On failure
        /// it sends a Failure message naming the group instead of throwing, leaving the bookmarks
        /// read before the error in place.
        /// </summary>
        private static void GetBookmarksForGroup(ref BookmarkGroup group)
        {
            var conn = CreateLocalConnectionString();

            try
            {
                using (var databaseConnection = new SqlCeConnection(conn))
                {
                    var command = new SqlCeCommand();
                    command.Connection = databaseConnection;
                    command.CommandText = "SELECT BookmarkId, Type, Location, Text, Title FROM Bookmark WHERE BookmarkGroupId=@1";
                    command.Parameters.AddWithValue("@1", group.GroupId);

                    databaseConnection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Bookmark bookmark = new Bookmark();
                            bookmark.BookmarkId = reader.GetGuid(0);
                            // Type holds the enum's integer value, so 1 becomes BookLocation and 4
                            // becomes Text.
                            bookmark.Type = (BookmarkType)reader.GetInt32(1);
                            bookmark.Location = reader.GetValue(2) == DBNull.Value ? null : reader.GetString(2);
                            bookmark.Text = reader.GetValue(3) == DBNull.Value ? null : reader.GetString(3);
                            bookmark.Name = reader.GetValue(4) == DBNull.Value ? null : reader.GetString(4);
                            bookmark.Parent = group;

                            group.Children.Add(bookmark);
                        }
                    }

                    databaseConnection.Close();
                }
            }
            catch
            {
                MessengerInfoMessage.SendMessage(
                    "Bookmark Reader",
                    String.Format("Failed to read bookmark for group {0}", group.Name),
                    MessageType.Failure);
            }
        }

        /// <summary>
        /// An empty GroupId is replaced with a new Guid on the passed object, so the caller sees
        /// the id that was stored. A null or empty ParentGroupId stores NULL, making the group a
        /// root group, and an empty ImageLocation stores NULL. Inserting an id that already exists
        /// fails on the primary key, and the exception propagates.
        /// </summary>
        public static void CreateBookmarkGroup(BookmarkGroup group)
        {
            if (group.GroupId == Guid.Empty)
            {
                group.GroupId = Guid.NewGuid();
            }
            
            var conn = CreateLocalConnectionString();
            using (var transactionScope = new TransactionScope())
            {
                using (var databaseConnection = new SqlCeConnection(conn))
                {
                    var cmdText = "INSERT INTO BookmarkGroup (GroupId, ParentGroupId, Name, ImageLocation) VALUES ( @1, @2, @3, @4)";
                    var command = new SqlCeCommand(cmdText, databaseConnection);

                    command.Parameters.AddWithValue("@1", group.GroupId);
                    command.Parameters.AddWithValue("@3", group.Name);

                    if (group.ParentGroupId == null || group.ParentGroupId == Guid.Empty)
                    {
                        command.Parameters.AddWithValue("@2", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@2", group.ParentGroupId);
                    }

                    if (String.IsNullOrEmpty(group.ImageLocation))
                    {
                        command.Parameters.AddWithValue("@4", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@4", group.ImageLocation);
                    }
                    
                    databaseConnection.Open();
                    command.ExecuteNonQuery();
                    // Complete comes only after the insert succeeds; if ExecuteNonQuery throws,
                    // disposing the scope without Complete rolls the transaction back.
                    transactionScope.Complete();
                    databaseConnection.Close();
                }
            }
        }

        /// <summary>
        /// Rewrites Name, ImageLocation and ParentGroupId of the row matching GroupId; a null or
        /// empty ParentGroupId moves the group to the root. A null group throws
        /// ArgumentNullException and an empty GroupId throws ArgumentException. If no row matches,
        /// nothing changes and no error is raised.
        /// </summary>
        internal static void UpdateBookmarkGroup(BookmarkGroup bookmarkGroup)
        {
            if (bookmarkGroup == null)
            {
                throw new ArgumentNullException("bookmarkGroup");
            }

            if (bookmarkGroup.GroupId == Guid.Empty)
            {
                throw new ArgumentException("BookmarkGroup.GroupId can not be null");
            }

            var conn = CreateLocalConnectionString();
            using (var transactionScope = new TransactionScope())
            {
                using (var databaseConnection = new SqlCeConnection(conn))
                {
                    var cmdText = "UPDATE BookmarkGroup SET Name = @1, ImageLocation = @2, ParentGroupId = @3 WHERE GroupId = @4";
                    var command = new SqlCeCommand(cmdText, databaseConnection);

                    command.Parameters.AddWithValue("@1", bookmarkGroup.Name);
                    command.Parameters.AddWithValue("@4", bookmarkGroup.GroupId);

                    if (String.IsNullOrEmpty(bookmarkGroup.ImageLocation))
                    {
                        command.Parameters.AddWithValue("@2", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@2", bookmarkGroup.ImageLocation);
                    }

                    if (bookmarkGroup.ParentGroupId == null || bookmarkGroup.ParentGroupId == Guid.Empty)
                    {
                        command.Parameters.AddWithValue("@3", DBNull.Value);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@3", bookmarkGroup.ParentGroupId);
                    }

                    databaseConnection.Open();
                    command.ExecuteNonQuery();
                    transactionScope.Complete();
                    databaseConnection.Close();
                }
            }

        }

        /// <summary>
        /// Saves a bookmark by deleting any row with its id and inserting it again inside one
        /// transaction, so the same call serves as both create and update. An empty BookmarkId
        /// first gets a new Guid on the passed object. bookmark.Parent must be set, because its
        /// GroupId fills BookmarkGroupId, which the schema requires to be non-null.
        /// </summary>
        public static void CreateOrUpdateBookmark(Bookmark bookmark)
        {
            if (bookmark.BookmarkId == Guid.Empty)
            {
                bookmark.BookmarkId = Guid.NewGuid();
            }
            var conn = CreateLocalConnectionString();
            using (var transactionScope = new TransactionScope())
            {
                using (var databaseConnection = new SqlCeConnection(conn))
                {
                    var cmdText = "DELETE Bookmark WHERE BookmarkId=@1";

                    var command = new SqlCeCommand(cmdText, databaseConnection);

                    command.Parameters.AddWithValue("@1", bookmark.BookmarkId);

                    databaseConnection.Open();
                    command.ExecuteNonQuery();

                    command.CommandText = "INSERT INTO Bookmark (BookmarkId, Type, Location, Text, Title, BookmarkGroupId) VALUES ( @1, @2, @3, @4, @5, @6)";
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@1", bookmark.BookmarkId);
                    // The enum is stored as its integer, for example BookLocation as 1, matching
                    // the cast used when reading.
                    command.Parameters.AddWithValue("@2", (int)bookmark.Type);
                    command.Parameters.AddWithValue("@6", bookmark.Parent.GroupId);

                    // Empty strings become NULL, so an empty Location, Text or Name is read back
                    // later as null.
                    if (String.IsNullOrEmpty(bookmark.Location))
                        command.Parameters.AddWithValue("@3", DBNull.Value);
                    else
                        command.Parameters.AddWithValue("@3", bookmark.Location);

                    if (String.IsNullOrEmpty(bookmark.Text))
                        command.Parameters.AddWithValue("@4", DBNull.Value);
                    else
                        command.Parameters.AddWithValue("@4", bookmark.Text);

                    if (String.IsNullOrEmpty(bookmark.Name))
                        command.Parameters.AddWithValue("@5", DBNull.Value);
                    else
                        command.Parameters.AddWithValue("@5", bookmark.Name);

                    command.ExecuteNonQuery();
                    transactionScope.Complete();
                    databaseConnection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes the bookmark with this id; an empty id throws ArgumentNullException, and an id
        /// with no row deletes nothing.
        /// </summary>
        internal static void RemoveBookmark(Guid bookmarkId)
        {
            if (bookmarkId == Guid.Empty)
            {
                throw new ArgumentNullException("bookmarkId");
            }

            var conn = CreateLocalConnectionString();
            using (var transactionScope = new TransactionScope())
            {
                using (var databaseConnection = new SqlCeConnection(conn))
                {
                    var cmdText = "DELETE Bookmark WHERE BookmarkId=@1";

                    var command = new SqlCeCommand(cmdText, databaseConnection);

                    command.Parameters.AddWithValue("@1", bookmarkId);

                    databaseConnection.Open();
                    command.ExecuteNonQuery();
                    transactionScope.Complete();
                    databaseConnection.Close();
                }
            }
        }

        /// <summary>
        /// Makes sure the database file exists before every connection, then builds the connection
        /// string for its path.
        /// </summary>
        private static string CreateLocalConnectionString()
        {
            EnsureDatabaseExists();
            return SqlCeDataManagerSupport.CreateConnectionString(
                Path.Combine(
                CommonFunctions.GetUserLocalSettingsFolder(),
                BookmarkGroup.BOOKMARKSFOLDER,
                BOOKMARKSFILENAME));
        }

        /// <summary>
        /// When the file is missing, CreateDirectory builds the bookmarks folder and its images
        /// subfolder in one call, since it creates every missing parent, and then the empty
        /// database is created with its schema. An existing file is used as it is, and its schema
        /// is not checked.
        /// </summary>
        private static string EnsureDatabaseExists()
        {
            string sourcePath = Path.Combine(
                CommonFunctions.GetUserLocalSettingsFolder(),
                BookmarkGroup.BOOKMARKSFOLDER,
                BOOKMARKSFILENAME);

            if (String.IsNullOrEmpty(sourcePath))
            {
                throw new ArgumentNullException("sourcePath");
            }

            if (!File.Exists(sourcePath))
            {
                Directory.CreateDirectory(Path.Combine(
                    CommonFunctions.GetUserLocalSettingsFolder(),
                    BookmarkGroup.BOOKMARKSFOLDER, BookmarkGroup.BOOKMARKSIMAGESFOLDER));

                CreateNewDatabase(SqlCeDataManagerSupport.CreateConnectionString(sourcePath));
            }

            return SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
        }


        /// <summary>
        /// Creates the database file, then adds the Bookmark and BookmarkGroup tables with primary
        /// and unique keys on their ids. The column sizes limit what can be saved: Title and Name
        /// hold at most 100 characters, Location 4000 and ImageLocation 1000. A failure in the
        /// schema commands is rethrown as SourceReadingException with the original error as its
        /// inner exception.
        /// </summary>
        private static void CreateNewDatabase(string connectionString)
        {
            SqlCeEngine sqlce = new SqlCeEngine(connectionString);
            sqlce.CreateDatabase();

            Collection<string> CommandTexts = new Collection<string>();
            CommandTexts.Add("CREATE TABLE [Bookmark] \r\n(\r\n  [BookmarkId] uniqueidentifier  NOT NULL  \r\n, [Type] int  NOT NULL  \r\n, [Location] nvarchar(4000) NULL  \r\n, [Text] ntext NULL  \r\n, [BookmarkGroupId] uniqueidentifier  NOT NULL  \r\n, [Title] nvarchar(100) NULL  \r\n);");
            CommandTexts.Add("CREATE TABLE [BookmarkGroup] \r\n(\r\n  [GroupId] uniqueidentifier  NOT NULL  \r\n, [ParentGroupId] uniqueidentifier  NULL  \r\n, [Name] nvarchar(100) NULL  \r\n, [ImageLocation] nvarchar(1000) NULL  \r\n);");
            CommandTexts.Add("ALTER TABLE [Bookmark] ADD CONSTRAINT [PK_Bookmark] PRIMARY KEY ([BookmarkId]);");
            CommandTexts.Add("ALTER TABLE [BookmarkGroup] ADD CONSTRAINT [PK__BookmarkGroup__0000000000000054] PRIMARY KEY ([GroupId]);");
            CommandTexts.Add("ALTER TABLE [Bookmark] ADD CONSTRAINT [UQ__Bookmark__0000000000000010] UNIQUE NONCLUSTERED ([BookmarkId]);");
            CommandTexts.Add("ALTER TABLE [BookmarkGroup] ADD CONSTRAINT [UQ__BookmarkGroup__0000000000000042] UNIQUE NONCLUSTERED ([GroupId]);");

            try
            {
                SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, CommandTexts);
            }
            catch (Exception e)
            {
                throw new SourceReadingException("Bookmarks source creation error", e);
            }
        }

        internal static void RemoveBookamrkGroup(Guid groupId)
        {
            if (groupId == Guid.Empty)
            {
                throw new ArgumentException("groupId");
            }

            var conn = CreateLocalConnectionString();
            using (var transactionScope = new TransactionScope())
            {
                using (var databaseConnection = new SqlCeConnection(conn))
                {
                    var cmdText = "DELETE Bookmark WHERE BookmarkGroupId=@1";
                    var command = new SqlCeCommand(cmdText, databaseConnection);
                    command.Parameters.AddWithValue("@1", groupId);
                    databaseConnection.Open();
                    command.ExecuteNonQuery();

                    command.CommandText = "DELETE BookmarkGroup WHERE ParentGroupId=@1";
                    command.ExecuteNonQuery();

                    command.CommandText = "DELETE BookmarkGroup WHERE GroupId=@1";
                    command.ExecuteNonQuery();

                    transactionScope.Complete();
                
                    databaseConnection.Close();
                }
            }
        }
    }
}
