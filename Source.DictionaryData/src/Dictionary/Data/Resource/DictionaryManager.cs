using Bible.Common;
using Bible.Common.Data;
using Bible.Data.Common;
using Source.DictionaryData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Transactions;

namespace Dictionary.Data.Resource
{
  /// <summary>
  /// Provides methods to add, update and remove dictionary entries
  /// </summary>
  public static class DictionaryManager
  {
    #region [ Available sources ]

    /// <summary>
    /// Finds the available dictionaries.
    /// </summary>
    /// <param name="searchPaths">The search paths.</param>
    internal static Collection<DictionaryInfo> FindAvailableDictionaries(
      Collection<string> searchPaths)
    {
      Collection<DictionaryInfo> sources = new Collection<DictionaryInfo>();
      if (searchPaths != null)
      {
        foreach (string path in searchPaths)
        {
          DirectoryInfo folder = new DirectoryInfo(path);
          if (folder.Exists)
          {
            // Every .dict file in the folder and its subfolders is read; unreadable ones yield
            // null and are skipped.
            FileInfo[] files = folder.GetFiles("*.dict", SearchOption.AllDirectories);
            // Files are read in parallel, so the order of the result does not follow file order.
            var foundSources = files.AsParallel().Select(x => ReadDictionaryInfo(x.FullName));
            foreach (var item in foundSources)
            {
              if (item != null)
              {
                sources.Add(item);
              }
            }
          }
        }
      }

      return sources;
    }

    /// <summary>
    /// Reads the dictionary information.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <param name="upgradeIfOld">if set to <c>true</c> [upgrade if old].</param>
    private static DictionaryInfo ReadDictionaryInfo(string filePath, bool upgradeIfOld = true)
    {
      string connectionString = SqlCeDataManagerSupport.CreateConnectionString(filePath);
      DictionaryInfo resourceInfo = null;

      const string sql = "SELECT Title, Code, Copyright, Language, Version, ExProperties FROM ResourceInfo";

      try
      {
        using (SqlCeConnection connection = new SqlCeConnection(connectionString))
        {
          SqlCeCommand command = new SqlCeCommand(sql, connection);
          connection.Open();
          using (SqlCeDataReader reader = command.ExecuteReader())
          {
            // Only the first info row is used; a file without one yields null and is left out of
            // the list.
            if (reader.Read())
            {
              resourceInfo = new DictionaryInfo(filePath);

              resourceInfo.Title = SqlCeDataManagerSupport.GetString(reader, "Title");
              resourceInfo.Code = SqlCeDataManagerSupport.GetString(reader, "Code");
              resourceInfo.Copyright = SqlCeDataManagerSupport.GetString(reader, "Copyright");
              resourceInfo.Language = SqlCeDataManagerSupport.GetString(reader, "Language");
              resourceInfo.Version = SqlCeDataManagerSupport.GetVersion(reader, "Version");
              resourceInfo.ExtendedProperties.ParsePropertyString(SqlCeDataManagerSupport.GetString(reader, "ExProperties"));

              // Language is never null after reading, so callers may compare it without a null
              // check.
              if (resourceInfo.Language == null)
              {
                resourceInfo.Language = string.Empty;
              }
            }
          }
          connection.Close();
        }

        // Runs after the connection is closed and only when an info row was read; it may change
        // the version on the object and in the file.
        UpgradeResourceVersion(connectionString, resourceInfo);
      }
      catch (SqlCeInvalidDatabaseFormatException)
      {
        // An old-format file gets one upgrade and one retry; passing false stops an endless loop
        // when the upgrade does not help.
        if (upgradeIfOld)
        {
          //Try upgrading and retry the database
          SqlCeDataManagerSupport.UpgradeDatabase(filePath);
          return ReadDictionaryInfo(filePath, false);
        }

        //The file has been corrupted
        File.Delete(filePath);
        return null;
      }
      catch (SqlCeException sqlCeException)
      {
        // SQLite's code 26 (not a database) is taken as a corrupted file; the file is deleted and
        // skipped, while any other SQL error is raised as SourceReadingException.
        if (sqlCeException.ErrorCode == 26)
        {
          //The file has been corrupted
          File.Delete(filePath);
          return null;
        }

        throw new SourceReadingException("Could not read dictionary info source.", sqlCeException);
      }

      return resourceInfo;
    }


    /// <summary>
    /// Saves the dictionary information.
    /// </summary>
    /// <param name="dictionaryInformation">The reference information.</param>
    internal static DictionaryInfo SaveDictionaryInfo(DictionaryInfo dictionaryInformation)
    {
      if (dictionaryInformation == null)
      {
        throw new ArgumentNullException("dictionaryInformation");
      }

      // Creates the database with its schema first when the file does not exist; the returned
      // connection string is not used further.
      EnsureDatabaseExists(dictionaryInformation.SourcePath);

      // Delete and insert share one transaction, so a failed insert leaves the old info row in
      // place.
      using (TransactionScope scope = new TransactionScope())
      {
        string connectionString = SqlCeDataManagerSupport.CreateConnectionString(dictionaryInformation.SourcePath);
        using (SqlCeConnection connection = new SqlCeConnection(connectionString))
        {
          //Delete all records from table
          string sql = "DELETE ResourceInfo";
          SqlCeCommand command = new SqlCeCommand(sql, connection);
          connection.Open();
          command.ExecuteNonQuery();


          //Insert a new Sinlge row
          command.CommandText = "INSERT INTO ResourceInfo (" +
            "Title,Code, Copyright, Language, Version, ExProperties" +
            ") VALUES ( " +
            "@Title, @Code, @Copyright, @Language, @Version, @ExProperties" +
            ")";
          command.Parameters.Clear();
          SqlCeDataManagerSupport.AddSqlParameter(command, "@Title", dictionaryInformation.Title);
          SqlCeDataManagerSupport.AddSqlParameter(command, "@Code", dictionaryInformation.Code);
          SqlCeDataManagerSupport.AddSqlParameter(command, "@Copyright", dictionaryInformation.Copyright);
          SqlCeDataManagerSupport.AddSqlParameter(command, "@Language", dictionaryInformation.Language);
          SqlCeDataManagerSupport.AddSqlParameter(command, "@Version", dictionaryInformation.Version);
          SqlCeDataManagerSupport.AddSqlParameter(command, "@ExProperties", dictionaryInformation.ExtendedProperties);

          command.ExecuteNonQuery();
          // Complete only marks the transaction; it commits when the scope is disposed at the end
          // of the using block.
          scope.Complete();

          connection.Close();
        }

        return dictionaryInformation;
      }
    }

    #endregion

    #region [ Entries Manipulation ]

    /// <summary>
    /// Deletes the dictionary entry.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="entry">The entry.</param>
    /// <exception cref="System.ArgumentException">
    /// The sourcePath parameter cannot be null or an empty string. 
    /// or
    /// The entry parameter cannot be null or an empty string.
    /// </exception>
    /// <exception cref="Bible.Data.Common.SourceReadingException"></exception>
    internal static void DeleteDictionaryEntry(string sourcePath, string entry)
    {
      string connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);

      string sql = "DELETE DictionaryEntry WHERE Entry=@1";
      Collection<SqlCeParameter> sqlCeParameters = new Collection<SqlCeParameter>();
      // Sized by entry.Length, so a null entry throws NullReferenceException before the query
      // runs.
      sqlCeParameters.Add(new SqlCeParameter("@1", System.Data.SqlDbType.NText, entry.Length) { Value = entry });
      SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, sql, sqlCeParameters);
    }

    /// <summary>
    /// Adds the dictionary entry.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="entry">The entry.</param>
    /// <param name="description">The description.</param>
    /// <exception cref="System.ArgumentException">
    /// The sourcePath parameter cannot be null or an empty string. 
    /// or
    /// The entry parameter cannot be null or an empty string.
    /// or
    /// The description parameter cannot be null or an empty string.
    /// </exception>
    /// <exception cref="Bible.Data.Common.SourceReadingException"></exception>
    internal static void AddDictionaryEntry(string sourcePath, string entry, string description)
    {
      string connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);

      string sql = "INSERT INTO DictionaryEntry (Entry,Description) " +
        "VALUES ( @1, @2)";

      Collection<SqlCeParameter> sqlCeParameters = new Collection<SqlCeParameter>();
      sqlCeParameters.Add(new SqlCeParameter("@1", System.Data.SqlDbType.NText, entry.Length) { Value = entry });
      sqlCeParameters.Add(new SqlCeParameter("@2", System.Data.SqlDbType.NText, description.Length) { Value = description });

      SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, sql, sqlCeParameters);
    }


    /// <summary>
    /// Adds entries to selected dictionary. All or none
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="dictionaryItems">The dictionary items.</param>
    /// <exception cref="System.ArgumentException">
    /// The sourcePath parameter cannot be null or an empty string. 
    /// or
    /// The description parameter cannot be null or an empty string.
    /// </exception>
    /// <exception cref="Bible.Data.Common.SourceReadingException"></exception>
    internal static void AddDictionaryEntries(string sourcePath,
      Collection<DictionaryItem> dictionaryItems)
    {
      string connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);

      Collection<Collection<SqlCeParameter>> parameters = new Collection<Collection<SqlCeParameter>>();
      string sql = "INSERT INTO DictionaryEntry (Entry,Description) " +
        "VALUES ( @1, @2)";

      foreach (var item in dictionaryItems)
      {
        Collection<SqlCeParameter> sqlCeParameters = new Collection<SqlCeParameter>();
        // A null Entry or Description in any item throws before anything is written.
        sqlCeParameters.Add(new SqlCeParameter("@1", System.Data.SqlDbType.NText, item.Entry.Length) { Value = item.Entry });
        sqlCeParameters.Add(new SqlCeParameter("@2", System.Data.SqlDbType.NText, item.Description.Length) { Value = item.Description });

        parameters.Add(sqlCeParameters);
      }

      SqlCeDataManagerSupport.RunNonQuerySQLs(connectionString, sql, parameters);
    }

    /// <summary>
    /// Updates the dictionary entry.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="entryName">Name of the entry.</param>
    /// <param name="description">The description.</param>
    /// <exception cref="System.ArgumentNullException">entryName</exception>
    /// <exception cref="System.ArgumentNullException">The description parameter cannot be null or an empty string.</exception>
    internal static void UpdateDictionaryEntry(string sourcePath, string entryName, string description)
    {
      // Both checks throw ArgumentNullException for empty strings as well as null; the first names
      // the parameter "entry".
      if (string.IsNullOrEmpty(entryName))
      {
        throw new ArgumentNullException("entry");
      }

      if (string.IsNullOrEmpty(description))
      {
        throw new ArgumentNullException("description");
      }

      string connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
      // The update is a delete followed by an insert in one transaction, so the entry is added
      // when it did not exist and the delete is rolled back if the insert fails.
      using (TransactionScope scope = new TransactionScope())
      {
        using (SqlCeConnection connection = new SqlCeConnection(connectionString))
        {
          string sql = "DELETE DictionaryEntry WHERE Entry=@1";
          SqlCeCommand command = new SqlCeCommand(sql, connection);

          SqlCeDataManagerSupport.AddSqlParameter(command, "@1", entryName);

          connection.Open();
          command.ExecuteNonQuery();

          command.CommandText = "INSERT INTO DictionaryEntry (Entry, Description) " +
            "VALUES ( @1, @2)";

          command.Parameters.Clear();

          SqlCeDataManagerSupport.AddSqlParameter(command, "@1", entryName);
          SqlCeDataManagerSupport.AddSqlParameter(command, "@2", description);

          command.ExecuteNonQuery();

          scope.Complete();
          connection.Close();
        }
      }


    }

    /// <summary>
    /// Gets all entries.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sorted">if set to <c>true</c> [sorted].</param>
    /// <returns>Collection of all entries in this dictionary</returns>
    /// <exception cref="System.ArgumentException">The sourcePath parameter cannot be null or an empty string. </exception>
    /// <exception cref="Bible.Data.Common.SourceReadingException"></exception>
    internal static Collection<string> GetAllEntries(string sourcePath, bool sorted)
    {

      string connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);

      Collection<string> entries = new Collection<string>();

      string sql = "SELECT Entry FROM DictionaryEntry";
      // Unsorted reads leave the order to the database.
      if (sorted)
      {
        sql += " ORDER BY Entry ASC";
      }

      try
      {
        using (SqlCeConnection connection = new SqlCeConnection(connectionString))
        {
          SqlCeCommand command = new SqlCeCommand(sql, connection);
          connection.Open();
          using (SqlCeDataReader reader = command.ExecuteReader())
          {
            while (reader.Read())
            {
              entries.Add(reader.GetString(reader.GetOrdinal("Entry")));
            }
          }
          connection.Close();
        }
      }
      catch (SqlCeException sqlException)
      {
        throw new SourceReadingException(Source.DictionaryData.Properties.Resources.CouldNotReadDictionaryEntriesError, sqlException);
      }

      return entries;

    }

    /// <summary>
    /// Reads the entry explanation.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="entry">The entry.</param>
    /// <exception cref="Bible.Data.Common.SourceReadingException"></exception>
    internal static string ReadEntryExplanation(string sourcePath, string entry)
    {
      string connectionString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);

      string sql = "SELECT Description FROM DictionaryEntry WHERE Entry=@Entry";

      try
      {
        using (SqlCeConnection connection = new SqlCeConnection(connectionString))
        {
          SqlCeCommand command = new SqlCeCommand(sql, connection);
          SqlCeDataManagerSupport.AddSqlParameter(command, "@Entry", entry);
          connection.Open();
          using (SqlCeDataReader reader = command.ExecuteReader())
          {
            if (reader.Read())
            {
              // Only the first matching row is read; Entry is the primary key, so there is at most
              // one.
              return reader.GetString(0);
            }
          }
          connection.Close();
        }
      }
      catch (SqlCeException sqlException)
      {
        throw new SourceReadingException(Source.DictionaryData.Properties.Resources.CouldNotReadDictionaryEntriesError, sqlException);
      }

      return null;

    }

    #endregion

    #region [ Database ]

    /// <summary>
    /// Exams the db existences.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    private static string EnsureDatabaseExists(string sourcePath)
    {
      if (string.IsNullOrEmpty(sourcePath))
      {
        throw new ArgumentNullException("sourcePath");
      }

      if (!File.Exists(sourcePath))
      {
        // The parent folder is created first because creating the database file does not create
        // missing folders.
        Directory.CreateDirectory(Path.GetDirectoryName(sourcePath));
        CreateNewDatabase(SqlCeDataManagerSupport.CreateConnectionString(sourcePath));
      }

      return SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
    }

    /// <summary>
    /// Creates the new database.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    private static void CreateNewDatabase(string connectionString)
    {
      SqlCeEngine engine = new SqlCeEngine(connectionString);
      engine.CreateDatabase();

      Collection<string> statements = new Collection<string>();
      // ResType defaults to Dictionary, so the info insert may leave it out; Title is NOT NULL, so
      // saving without a title fails.
      statements.Add(@"CREATE TABLE [ResourceInfo] 
(
  [Title] nvarchar(255) NOT NULL  
, [Code] nvarchar(100) NULL   
, [Description] nvarchar(4000) NULL
 
, [Copyright] nvarchar(4000) NULL  
, [Language] nvarchar(20) NULL
, [Version] nvarchar(24) NULL  
, [ExProperties] nvarchar(4000) NULL    
, [ResType] nvarchar(100) NOT NULL DEFAULT 'Dictionary'
);");
      // Entry is limited to 255 characters and is the primary key, so adding an existing entry
      // fails; use the update path instead.
      statements.Add(@"CREATE TABLE [DictionaryEntry] 
(
  [Entry] nvarchar(255) NOT NULL  
, [Description] ntext NULL  
);");


      statements.Add(@"ALTER TABLE [ResourceInfo] ADD CONSTRAINT [PK__ResourceInfo__Title] PRIMARY KEY ([Title]);");
      statements.Add(@"ALTER TABLE [ResourceInfo] ADD CONSTRAINT [UQ__ResourceInfo__Title] UNIQUE NONCLUSTERED ([Title]);");
      statements.Add(@"ALTER TABLE [ResourceInfo] ADD CONSTRAINT [UQ__Dictionary__Code] UNIQUE NONCLUSTERED ([Code]);");

      statements.Add(@"ALTER TABLE [DictionaryEntry] ADD CONSTRAINT [PK__DictionaryEntry__Entry] PRIMARY KEY ([Entry]);");
      statements.Add(@"ALTER TABLE [DictionaryEntry] ADD CONSTRAINT [UQ__DictionaryEntry__Entry] UNIQUE NONCLUSTERED ([Entry]);");


      //Version 1.1.0.0
      statements.Add("CREATE NONCLUSTERED INDEX IDX_DictionaryEntry_Entry ON DictionaryEntry(Entry);");

      try
      {
        // Any schema failure surfaces as SourceReadingException; the database file created above
        // is left on disk.
        SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, statements);
      }
      catch (Exception ex)
      {
        throw new SourceReadingException("Dictionary source creation error", ex);
      }
    }

    /// <summary>
    /// Upgrades the resource version.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="resourceInfo">The resource information.</param>
    private static void UpgradeResourceVersion(string connectionString, DictionaryInfo resourceInfo)
    {
      try
      {
        // 1.0.0.0 =>1.1.0.0
        if (resourceInfo != null && resourceInfo.Version == new Version(1, 0, 0, 0))
        {
          //Performance Optimization
          resourceInfo.Version = new Version(1, 1, 0, 0);
          Collection<string> statements = new Collection<string>();
          statements.Add("CREATE NONCLUSTERED INDEX IDX_DictionaryEntry_Entry ON DictionaryEntry(Entry);");

          statements.Add("UPDATE ResourceInfo SET Version = '1.1.0.0'");

          SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, statements);
        }

      }
      catch
      {
        try
        {
          resourceInfo.Version = new Version(1, 0, 0, 1);
          Collection<string> statements = new Collection<string>();
          statements.Add("UPDATE ResourceInfo SET Version = '1.0.0.1'");
          SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, statements);
        }
        catch
        {
        }
      }
    }


    /// <summary>
    /// Upgrades the dictionary database.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    private static void UpgradeDictionaryDB(string connectionString)
    {
      Collection<string> statements = new Collection<string>();

      //Version 1.1.0.0
      statements.Add("CREATE NONCLUSTERED INDEX IDX_DictionaryEntry_Entry ON DictionaryEntry(Entry);");

      try
      {
        SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, statements);
      }
      catch (Exception)
      {
      }
    }
    #endregion

    #region [ Import / Export]

    /// <summary>
    /// Deletes the dictionary source file, either by its path or by its name in the search paths
    /// </summary>
    /// <param name="searchPaths">Paths to be searched for dictionary sources</param>
    /// <param name="name">The path or name of the source.</param>
    internal static void DeleteSourceFile(Collection<string> searchPaths, string name)
    {
      // Deletes by full path only when no search paths are given; a null list with a bare name
      // deletes nothing.
      if (searchPaths == null && Path.IsPathRooted(name))
      {
        //This is a path
        try
        {
          File.Delete(name);
        }
        catch { }
      }
      else
      {
        if (searchPaths != null)
        {
          foreach (string path in searchPaths)
          {
            DirectoryInfo folder = new DirectoryInfo(path);
            if (folder.Exists)
            {
              // The name is given without extension; ".dict" is added and the file name is matched
              // again case-insensitively, and every match in any subfolder is deleted.
              FileInfo[] files = folder.GetFiles(string.Format("{0}.dict", name), SearchOption.AllDirectories);
              foreach (FileInfo file in files)
              {
                if (Path.GetFileName(file.FullName).Equals(string.Format("{0}.dict", name),
                  StringComparison.OrdinalIgnoreCase))
                {
                  try
                  {
                    // Failures to delete a single file are ignored so the remaining matches are
                    // still tried.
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

  }
}
