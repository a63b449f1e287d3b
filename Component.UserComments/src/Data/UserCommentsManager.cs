namespace Component.UserComments.Data
{
    using System;
    using System.Collections.ObjectModel;
    using System.Data.SqlServerCe;
    using System.IO;
    using System.Transactions;

    public static class UserCommentsManager
    {
        /// <summary>
        /// Name of the file that contains the user comments database.
        /// </summary>
        private const string USERCOMMENSFILENAME = "Component.UserComments.xml";

        /// <summary>
        /// A save replaces the stored comment: any row with this Location is deleted, then a new
        /// one is inserted. Null or empty Text leaves only the delete, so an emptied editor removes
        /// the comment. A null comment throws.
        /// </summary>
        public static void SaveUserComment(UserComment comment)
        {
            if (null == comment) {
                throw new ArgumentNullException(nameof(comment));
            }
            string connectionStr = CreateLocalConnectionString();
            using (TransactionScope scope = new TransactionScope()) {
                using (SqlCeConnection connection = new SqlCeConnection(connectionStr)) {
                    string deleteStatement = "DELETE UserComment WHERE Location=@1";
                    SqlCeCommand command = new SqlCeCommand(deleteStatement, connection);
                    command.Parameters.AddWithValue("@1", comment.Location);
                    connection.Open();
                    command.ExecuteNonQuery();

                    //If we have some text to insert we need to do it now.
                    if (!string.IsNullOrEmpty(comment.Text)) {
                        command.CommandText = "INSERT INTO UserComment (Location, Type, FormattedComment, TextComment) VALUES ( @1, @2, @3, @4)";
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@1", comment.Location);
                        command.Parameters.AddWithValue("@2", comment.Type.TypeValue);
                        command.Parameters.AddWithValue("@3", comment.FormattedText);
                        command.Parameters.AddWithValue("@4", comment.Text);
                        command.ExecuteNonQuery();
                    }

                    // Complete must be called before the scope is disposed. Without it, the delete
                    // and the insert are rolled back.
                    scope.Complete();
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns the first matching row, or null when there is none. A read failure throws
        /// SourceReadingException, so that it is not taken for no comment.
        /// </summary>
        public static UserComment GetCommentFor(string location)
        {
            string connectionStr = CreateLocalConnectionString();
            string cmdStr = "SELECT Location, Type, FormattedComment, TextComment FROM UserComment WHERE Location=@Location";
            try {
                using (SqlCeConnection connection = new SqlCeConnection(connectionStr)) {
                    SqlCeCommand command = new SqlCeCommand(cmdStr, connection);
                    command.Parameters.AddWithValue("@Location", location);
                    connection.Open();
                    using (SqlCeDataReader reader = command.ExecuteReader()) {
                        if (reader.Read()) {
                            UserComment result = new UserComment();
                            // GetString throws on a NULL column. The catch reports that as a
                            // failed read of the whole comment.
                            result.Location = reader.GetString(0);
                            result.Type = new CommentType(reader.GetInt32(1));
                            result.FormattedText = reader.GetString(2);
                            result.Text = reader.GetString(3);
                            return result;
                        }
                    }
                    connection.Close();
                }
            } catch (Exception e) {
                throw new Bible.Data.Common.SourceReadingException("User comment reading error", e);
            }
            return null;
        }

        /// <summary>
        /// Creates the local connection string.
        /// </summary>
        /// <returns></returns>
        private static string CreateLocalConnectionString()
        {
            // Called for its side effect: it creates the database file on first use. Its return
            // value is not used.
            EnsureDatabaseExists();
           return Bible.Common.Data.SqlCeDataManagerSupport.CreateConnectionString(Path.Combine(Bible.Common.CommonFunctions.GetUserLocalSettingsFolder(), USERCOMMENSFILENAME));
        }

        /// <summary>
        /// Makes sure the database exists, creating it when missing, and returns its connection string.
        /// </summary>
        private static string EnsureDatabaseExists()
        {
            string path = Path.Combine(Bible.Common.CommonFunctions.GetUserLocalSettingsFolder(), USERCOMMENSFILENAME);
            if (string.IsNullOrEmpty(path)) {
                throw new ArgumentNullException("sourcePath");
            }

            if (!File.Exists(path)) {
                CreateNewDatabase(Bible.Common.Data.SqlCeDataManagerSupport.CreateConnectionString(path));
            }
            return Bible.Common.Data.SqlCeDataManagerSupport.CreateConnectionString(path);
        }

        /// <summary>
        /// This will create a new database for the specific path and connectionString and populate it with the needed Tables and Indexes.
        /// </summary>
        /// <param name="connectionString">The connection string to use to create the database.</param>
        private static void CreateNewDatabase(string connectionString)
        {
            SqlCeEngine engine = new SqlCeEngine(connectionString);
            engine.CreateDatabase();
            // create creation statement list
            Collection<string> createStatements = new Collection<string>();
            // Location is neither a key nor unique. One row per location holds only because
            // SaveUserComment deletes before it inserts. Locations are limited to 4000 characters.
            createStatements.Add(@"CREATE TABLE [UserComment] 
(
  [Location] nvarchar(4000) NOT NULL  
, [Type] int  NULL  
, [FormattedComment] ntext NULL  
, [TextComment] ntext NULL  
);");

            // execute the creation statements
            try {
                Bible.Common.Data.SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, createStatements);
            } catch (Exception e) {
                // The file already exists after CreateDatabase. A failed table creation is
                // therefore not retried on the next call, because EnsureDatabaseExists only checks
                // File.Exists.
                throw new Bible.Data.Common.SourceReadingException("Bookmarks source creation error", e);
            }
        }
    }
}
