/*
 * Reads and writes Bible texts kept in SQL Server Compact database files with the .btx extension,
 * where each verse is stored as one or more BibleVerse rows keyed by Book, Chapter, Verse and
 * Sequence. The read methods run a parameterised query ordered by location and then Sequence, and
 * fold consecutive rows with the same location into one VerseText whose TextParts keep that row
 * order. The add methods insert one row per text part, numbering Sequence from 0 within each
 * verse, and DeleteVerse and UpdateBibleVerse run inside a TransactionScope. FindAvailableBibles
 * scans folders for .btx files and loads each one's ResourceInfo, BookGroup and BibleBook metadata
 * through ReadBibleInfo, which may upgrade or delete a file along the way. SaveBibleInformation
 * replaces that metadata and creates the database and its schema first if the file does not exist.
 */
namespace Source.BibleData.Resource
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Data;
  using System.Data.SqlServerCe;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Transactions;
  using Bible.Data.Common;
  using Bible.Common.Data;
  using Bible.Module.Common;
  using Source.BibleData.Properties;

  /// <summary>Class for accessing and manipulating Bible text database.</summary>
  internal static class BibleManager
  {
    #region Internal Methods

    /// <summary>Reads the chapter from source Bible.</summary>
    /// <param name="bible">The Bible source.</param>
    /// <param name="chapterCode">The code of the chapter to read.</param>
    /// <returns>The chapter texts.</returns>
    internal static Collection<VerseText> ReadChapter(BibleInfo bible, VerseNumber chapterCode)
    {
      // Null arguments return null instead of throwing, which is also the result when the query
      // fails, so callers cannot tell the two cases apart.
      if (chapterCode == null || bible == null)
      {
        return null;
      }

      // Only a connection string is built here and the file is not checked for existence, so a
      // missing file shows up as an open failure inside the try below.
      string conString = SqlCeDataManagerSupport.CreateConnectionString(bible.SourcePath);

     Collection<VerseText> verseTexts = new Collection<VerseText>();
      // Sorting on Sequence within each verse restores the order in which the add methods wrote
      // the parts, and the grouping loop below depends on all rows of one verse arriving next to
      // each other.
      string commandText = "SELECT VerseText, Book, Chapter, Verse, TextType, Sequence " +
      "FROM BibleVerse " +
      "WHERE Book=@Book AND Chapter=@Chapter " +
      " ORDER BY Book ASC, Chapter ASC, Verse ASC, Sequence ASC";

      // Every exception, whether from opening the file, a missing column or a cast, is swallowed
      // and turned into null, while an empty collection means the chapter simply has no rows.
      try
      {
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          SqlCeCommand cmd = new SqlCeCommand(commandText, con);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Book", chapterCode.Book);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Chapter", chapterCode.Chapter);
        
          con.Open();
          using (var reader = cmd.ExecuteReader())
          {
            // The grouping depends on the first row's location comparing unequal to the
            // default-constructed currLoc, so a VerseText exists before the first part is added to
            // currVerse.
            VerseText currVerse = null;
            VerseNumber currLoc = new VerseNumber();
            while (reader.Read())
            {
              VerseNumber loc = new VerseNumber(
                  SqlCeDataManagerSupport.GetInt32(reader, "Book"),
                  SqlCeDataManagerSupport.GetInt32(reader, "Chapter"),
                  SqlCeDataManagerSupport.GetInt32(reader, "Verse"));
              
              // A new VerseText is started each time the location changes. For example, rows for
              // 1:1:1 with Sequence 0, 1:1:1 with Sequence 1 and 1:1:2 with Sequence 0 give two
              // VerseTexts holding two parts and one part.
              if (currLoc != loc)
              {
                currVerse = new VerseText(bible, loc);
                verseTexts.Add(currVerse);
                currLoc = loc;
              }

              // TextType is stored as an int and cast back to TextPartType, matching the (int)
              // casts used when rows are written.
              TextPart vp = new TextPart(
                          SqlCeDataManagerSupport.GetString(reader, "VerseText"),
                          (TextPartType)SqlCeDataManagerSupport.GetInt32(reader, "TextType"));

              currVerse.TextParts.Add(vp);
            }
          }

          // The using block also disposes the connection, so it is released even when reading
          // throws before this line.
          con.Close();
        }
      }
      catch
      {
        return null;
      }

      return verseTexts;
    }

    /// <summary>Reads the verse from source Bible.</summary>
    /// <param name="bible">The Bible source.</param>
    /// <param name="verseCode">The code of the verse to read.</param>
    /// <returns>The verse texts.</returns>
    internal static VerseText ReadVerse(BibleInfo bible, VerseNumber verseCode)
    {
      // Null arguments return null, the same result as a verse with no rows or a failed read.
      if (verseCode == null || bible == null)
      {
        return null;
      }

      string conString = SqlCeDataManagerSupport.CreateConnectionString(bible.SourcePath);

      // The value stays null when no row matches, so an unknown verse gives null rather than an
      // empty VerseText.
      VerseText verseText = null;
      string commandText = "SELECT VerseText, Book, Chapter, Verse, TextType, Sequence " +
      "FROM BibleVerse " +
      "WHERE Book=@Book AND Chapter=@Chapter AND Verse=@Verse " +
      " ORDER BY Book ASC, Chapter ASC, Verse ASC, Sequence ASC";

      try
      {
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          SqlCeCommand cmd = new SqlCeCommand(commandText, con);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Book", verseCode.Book);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Chapter", verseCode.Chapter);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Verse", verseCode.Verse);        
        
          con.Open();
          using (var reader = cmd.ExecuteReader())
          {
            while (reader.Read())
            {
              // The VerseText is created from the first row only, because the WHERE clause makes
              // every row share the same Book, Chapter and Verse.
              if (verseText == null)
              {
                VerseNumber loc = new VerseNumber(
                SqlCeDataManagerSupport.GetInt32(reader, "Book"),
                SqlCeDataManagerSupport.GetInt32(reader, "Chapter"),
                SqlCeDataManagerSupport.GetInt32(reader, "Verse"));

                verseText = new VerseText(bible, loc);
              }
 
              TextPart part = new TextPart(
                SqlCeDataManagerSupport.GetString(reader, "VerseText"),
                (TextPartType)SqlCeDataManagerSupport.GetInt32(reader, "TextType"));

              // Parts are appended in Sequence order, as set by the ORDER BY.
              verseText.TextParts.Add(part);
            }
          }
          con.Close();
        }
      }
      catch
      {
        return null;
      }

      return verseText;
    }

    /// <summary>Gets the verse range texts from source Bible.</summary>
    /// <param name="bible">The Bible source.</param>
    /// <param name="textRange">The verse range to read.</param>
    /// <returns>The verse range texts.</returns>
    internal static Collection<VerseText> ReadVerseRange(BibleInfo bible, VerseRange textRange)
    {
      // Null arguments return null, and so does any exception in the try below.
      if (textRange == null || bible == null)
      {
        return null;
      }

      string conString = SqlCeDataManagerSupport.CreateConnectionString(bible.SourcePath);

      Collection<VerseText> verseRangeTexts = new Collection<VerseText>();
      string commandText = "";
      // The query takes one of three shapes, and the parameters added below must match the shape
      // chosen here. Ranges that span chapters filter only by book and chapter in SQL (only by
      // book when they span books or give no chapter), and the verse bounds are then applied row
      // by row in the read loop.
      bool acrossBooks = textRange.VerseFrom.Book != textRange.VerseTo.Book || !textRange.VerseFrom.Chapter.HasValue;
      // Any range that spans books also spans chapters, so every multi-chapter range falls into
      // the first query shape.
      bool acrossChapters = acrossBooks || textRange.VerseFrom.Chapter != textRange.VerseTo.Chapter;
      if (acrossChapters)
      {
          commandText = "SELECT VerseText, Book, Chapter, Verse, TextType, Sequence " +
              "FROM BibleVerse " +
              "WHERE Book>=@BookFrom AND Chapter>=@ChapterFrom " +
              "AND Book<=@BookTo AND Chapter<=@ChapterTo" +
              " ORDER BY Book ASC, Chapter ASC, Verse ASC, Sequence ASC";
      }
      else if (textRange.VerseTo.Verse.HasValue)
      {
          commandText = "SELECT VerseText, Book, Chapter, Verse, TextType, Sequence " +
              "FROM BibleVerse " +
              "WHERE Book>=@BookFrom AND Chapter>=@ChapterFrom AND Verse>=@VerseFrom" +
              " AND Book<=@BookTo AND Chapter<=@ChapterTo AND Verse<=@VerseTo" +
              " ORDER BY Book ASC, Chapter ASC, Verse ASC, Sequence ASC";
      }
      else
      {
          commandText = "SELECT VerseText, Book, Chapter, Verse, TextType, Sequence " +
              "FROM BibleVerse " +
              "WHERE Book>=@BookFrom AND Chapter>=@ChapterFrom AND Verse>=@VerseFrom" +
              " AND Book<=@BookTo AND Chapter<=@ChapterTo" +
              " ORDER BY Book ASC, Chapter ASC, Verse ASC, Sequence ASC";
      }

      try
      {
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          SqlCeCommand cmd = new SqlCeCommand(commandText, con);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@BookFrom", textRange.VerseFrom.Book);
          // The SQL compares Chapter against both bounds no matter which book a row belongs to, so
          // ranges across books widen the chapter bounds to 0 and int.MaxValue. For example,
          // 1:50:1 to 2:3:1 would give Chapter>=50 AND Chapter<=3 and match nothing, while the
          // widened bounds return all of books 1 and 2 for the loop to trim.
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@ChapterFrom", acrossBooks ? 0 : textRange.VerseFrom.Chapter);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@BookTo", textRange.VerseTo.Book);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@ChapterTo", acrossBooks ? int.MaxValue : textRange.VerseTo.Chapter);

          // Only the two same-chapter queries contain @VerseFrom, and only one of them contains
          // @VerseTo, so these parameters are added only when the chosen text uses them.
          if (!acrossChapters)
          {
              // A missing start verse defaults to verse 1, so the range begins at the top of the
              // chapter.
              SqlCeDataManagerSupport.AddSqlParameter(cmd, "@VerseFrom", textRange.VerseFrom.Verse.HasValue ? textRange.VerseFrom.Verse : 1);
              if (textRange.VerseTo.Verse.HasValue)
              {
                  SqlCeDataManagerSupport.AddSqlParameter(cmd, "@VerseTo", textRange.VerseTo.Verse);
              }
          }

          con.Open();
          using (var reader = cmd.ExecuteReader())
          {
            VerseText currVerse = null;
            VerseNumber currLoc = new VerseNumber();
            while (reader.Read())
            {
              VerseNumber loc = new VerseNumber(
                  SqlCeDataManagerSupport.GetInt32(reader, "Book"),
                  SqlCeDataManagerSupport.GetInt32(reader, "Chapter"),
                  SqlCeDataManagerSupport.GetInt32(reader, "Verse"));

              // Only the cross-chapter query returns rows outside the range. The trimming assumes
              // VerseNumber's < and > order locations the same way as the SQL ORDER BY.
              if (acrossChapters)
              {
                  // Rows before the start, such as chapter 2 verses 1 to 4 when the range starts
                  // at 2:5, are skipped one by one.
                  if (loc < textRange.VerseFrom)
                  {
                      continue;
                  }
                
                  // Rows arrive in ascending location order, so the first row past VerseTo means
                  // no later row can be in range and reading stops.
                  if (loc > textRange.VerseTo)
                  {
                      break;
                  }
              }

              // Rows left after trimming are grouped into VerseTexts in the same way as in
              // ReadChapter.
              if (currLoc != loc)
              {
                  currVerse = new VerseText(bible, loc);
                  verseRangeTexts.Add(currVerse);
                  currLoc = loc;
              }

              TextPart vp = new TextPart(
                  SqlCeDataManagerSupport.GetString(reader, "VerseText"),
                  (TextPartType)SqlCeDataManagerSupport.GetInt32(reader, "TextType"));
              currVerse.TextParts.Add(vp);
            }
          }
          con.Close();
        }
      }
      catch
      {
        return null;
      }

      return verseRangeTexts;
    }

    /// <summary>Gets text by their type.</summary>
    /// <param name="bible">The Bible resource to search on.</param>
    /// <param name="textPartType">Type of the text.</param>
    /// <returns>Bible text locations and their text.</returns>
    internal static Collection<VerseText> GetTextPartsByType(BibleInfo bible, TextPartType textPartType)
    {
      // A null Bible returns null, and so does any exception in the try below.
      if (bible == null)
      {
        return null;
      }

      string conString = SqlCeDataManagerSupport.CreateConnectionString(bible.SourcePath);

      Collection<VerseText> verseTexts = new Collection<VerseText>();
      // Only rows of the requested type are read, so each returned VerseText holds just those
      // parts and not the whole verse.
      string commandText = "SELECT VerseText, Book, Chapter, Verse, TextType, Sequence " +
      "FROM BibleVerse " +
      "WHERE TextType=@TextType" +
      " ORDER BY Book ASC, Chapter ASC, Verse ASC, Sequence ASC";

      try
      {
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          SqlCeCommand cmd = new SqlCeCommand(commandText, con);
          // The enum is passed as an int to match how TextType is stored.
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@TextType", (int)textPartType);
        
          con.Open();
          using (var reader = cmd.ExecuteReader())
          {
            VerseText currVerse = null;
            VerseNumber currLoc = new VerseNumber();
            while (reader.Read())
            {
              VerseNumber loc = new VerseNumber(
                  SqlCeDataManagerSupport.GetInt32(reader, "Book"),
                  SqlCeDataManagerSupport.GetInt32(reader, "Chapter"),
                  SqlCeDataManagerSupport.GetInt32(reader, "Verse"));
              
              if (currLoc != loc)
              {
                currVerse = new VerseText(bible, loc);
                verseTexts.Add(currVerse);
                currLoc = loc;
              }

              TextPart vp = new TextPart(
                          SqlCeDataManagerSupport.GetString(reader, "VerseText"),
                          (TextPartType)SqlCeDataManagerSupport.GetInt32(reader, "TextType"));

              currVerse.TextParts.Add(vp);
            }
          }

          con.Close();
        }
      }
      catch
      {
        return null;
      }

      return verseTexts;
    }
    
    /// <summary>Searches the specified source Bible the selected search criterias.</summary>
    /// <param name="searchParameters">The search parameters and critesas of data that should be searched.</param>
    /// <returns>Search results.</returns>
    internal static Collection<VerseText> Search(BibleSearchParameters searchParameters)
    {
      // These lines run before the try, so a null searchParameters, FindWhat or TheBible raises a
      // plain exception that is not wrapped in SourceReadingException.
      string findWhat = searchParameters.FindWhat;
      string conString = SqlCeDataManagerSupport.CreateConnectionString(searchParameters.TheBible.SourcePath);

      // list for all tuples that are a result for the textToSearch
      var result = new Collection<VerseText>();

      // Change from user query to search query.
      findWhat = findWhat.Replace("*", string.Empty); // Fulltext extensions
      // Wildcards are removed for the SQL pass so that each word becomes a plain substring test,
      // while the regex pass below reads the original FindWhat and keeps them.
      findWhat = findWhat.Replace("%", string.Empty);

      // Blank entries in the parsed word list are skipped when the WHERE clause is built.
      string[] wordsList = CsvOperation.ParseString(findWhat);

      try
      {
        // open the connection to the database
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          SqlCeCommand cmd = new SqlCeCommand();
          StringBuilder sb = new StringBuilder("SELECT VerseText, TextType, Sequence, Book, Chapter, Verse FROM BibleVerse WHERE ");
          int parameterIndex = 0;
          foreach (string word in wordsList)
          {
            if (!string.IsNullOrEmpty(word.Trim()))
            {
                // Each word is trimmed and wrapped as a contains-pattern, so "love" becomes
                // "%love%".
                string likeString = word.Contains('%') ? word : string.Format("%{0}%", word.Trim());
              
                // The conditions are joined with AND at row level, so every word must occur within
                // a single text part row. A verse whose words are split across its parts is not
                // found.
                sb.AppendFormat("VerseText LIKE @{0} AND ", parameterIndex);
                // Parameter names are the running counter parameterIndex, which the book bounds below continue,
                // so every placeholder in the command stays unique.
                SqlCeDataManagerSupport.AddSqlParameter(cmd, "@" + parameterIndex.ToString(), likeString);
                parameterIndex++;
            }
          }

          if (parameterIndex > 0)
          {
            // This drops the trailing "AND " but keeps the space before it. For example, two words
            // leave "VerseText LIKE @0 AND VerseText LIKE @1 ", and the book bounds are then
            // appended after that.
            sb.Length -= 4;    
          }
          else
          {
            // No word to look for, so no verse is found.
            return result;
          }

          // Only the Book of From is used, so the lower limit always covers whole books.
          if (searchParameters.From != null)
          {
            sb.AppendFormat(" AND Book >= @{0}", parameterIndex);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@" + parameterIndex.ToString(), searchParameters.From.Book);
            parameterIndex++;
          }

          // Only the Book of To is used, so the upper limit includes every chapter of that book.
          if (searchParameters.To != null)
          {
            sb.AppendFormat(" AND Book <= @{0}", parameterIndex);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@" + parameterIndex.ToString(), searchParameters.To.Book);
            parameterIndex++;
          }

          sb.Append(" ");
          // Parts of type Weed are never searched. The enum value is written into the SQL as an
          // integer literal rather than passed as a parameter.
          sb.AppendFormat("AND TextType <> {0} ORDER BY Book ASC, Chapter ASC, Verse ASC, Sequence ASC", (int)TextPartType.Weed);
          cmd.Connection = con;
          cmd.CommandText = sb.ToString();

          con.Open();
          using (var reader = cmd.ExecuteReader())
          {
            // Only rows that matched the LIKE filter are read, so each VerseText in result holds
            // just its matching parts, and the regex below tests that text only.
            VerseText currVerse = null;
            VerseNumber currLoc = new VerseNumber();
            while (reader.Read())
            {
              VerseNumber loc = new VerseNumber(
                  SqlCeDataManagerSupport.GetInt32(reader, "Book"),
                  SqlCeDataManagerSupport.GetInt32(reader, "Chapter"),
                  SqlCeDataManagerSupport.GetInt32(reader, "Verse"));
              
              if (currLoc != loc)
              {
                currVerse = new VerseText(searchParameters.TheBible, loc);
                result.Add(currVerse);
                currLoc = loc;
              }

              TextPart vp = new TextPart(
                          SqlCeDataManagerSupport.GetString(reader, "VerseText"),
                          (TextPartType)SqlCeDataManagerSupport.GetInt32(reader, "TextType"));

              currVerse.TextParts.Add(vp);
            }
          }
          
          // At this point result holds the candidate verses from SQL in book, chapter and verse
          // order.
          con.Close();
        }

        // Second pass over the LIKE results. The non-blank words, taken literally, are joined as
        // alternatives that no word character may touch on either side, and * or % becomes
        // [a-zA-Z0-9]*. For example, "love*" gives (?<!\w)(love[a-zA-Z0-9]*)(?!\w), which matches
        // "loved" but not "glove".
        string[] patternWords = CsvOperation.ParseString(searchParameters.FindWhat).Where(w => !string.IsNullOrEmpty(w.Trim())).Select(w => Regex.Escape(w.Trim())).ToArray();
        string pattern = string.Join("|", patternWords);
        pattern = "(?<!\\w)(" + pattern + ")(?!\\w)";
        pattern = pattern.Replace("\\*", "[a-zA-Z0-9]*");
        pattern = pattern.Replace("%", "[a-zA-Z0-9]*");
        // CaseSensitiveSearch affects only this regex pass and not the earlier LIKE pass.
        var regEx = new Regex(pattern, searchParameters.CaseSensitiveSearch ? RegexOptions.None : RegexOptions.IgnoreCase);
        
        // AsOrdered keeps the book, chapter and verse order of the SQL pass while the filtering
        // runs as a parallel query.
        ParallelQuery<VerseText> results = (from v in result where regEx.IsMatch(v.Text) select v).AsParallel().AsOrdered();
        Collection<VerseText> onlyFullRes = new Collection<VerseText>();
        // The parallel results are copied into a Collection to match the return type.
        foreach (VerseText v in results)
        {
            onlyFullRes.Add(v);
        }

        result = onlyFullRes;
      }
      catch (Exception e)
      {
        // Every failure inside the try, from the database or from building the regex, reaches the
        // caller as a SourceReadingException.
        throw new SourceReadingException("Bible search error", e);
      }

      return result;
    }

    /// <summary>Adds new verse to the Bible source.</summary>
    /// <param name="sourcePath">The Bible source .btx path.</param>
    /// <param name="verseNumber">The verse location.</param>
    /// <param name="text">The text of the verse.</param>
    internal static void AddBibleVerse(string sourcePath, VerseNumber verseNumber, string text)
    {
      // The parameter is reused to hold the connection string built from the path.
      sourcePath = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
      Collection<SqlCeParameter> parameters = new Collection<SqlCeParameter>();
      // A single row is written with type Text and Sequence 0. Existing rows for the location are
      // not removed, so calling this for a verse that already has rows adds one more part;
      // UpdateBibleVerse replaces a whole verse instead.
      string sqlString = "INSERT INTO BibleVerse (VerseText,TextType,Sequence,Book,Chapter,Verse) VALUES ( @1, @2, @3, @4, @5, @6)";
      // The NText size is taken from text.Length, so text must not be null.
      parameters.Add(new SqlCeParameter("@1", SqlDbType.NText, text.Length) { Value = text });
      parameters.Add(new SqlCeParameter("@2", SqlDbType.Int, 4) { Value = (int)TextPartType.Text });
      parameters.Add(new SqlCeParameter("@3", SqlDbType.Int, 4) { Value = 0 });
      // The location parts go in as Int32 values; the BibleVerse columns are NOT NULL, so the
      // VerseNumber needs Book, Chapter and Verse.
      parameters.Add(new SqlCeParameter("@4", verseNumber.Book) { DbType = DbType.Int32 });
      parameters.Add(new SqlCeParameter("@5", verseNumber.Chapter) { DbType = DbType.Int32 });
      parameters.Add(new SqlCeParameter("@6", verseNumber.Verse) { DbType = DbType.Int32 });

      SqlCeDataManagerSupport.RunNonQuerySQL(sourcePath, sqlString, parameters);
    }

    /// <summary>Adds the bible verses.</summary>
    /// <param name="sourcePath">The Bible source .btx path.</param>
    /// <param name="verseTexts">The verse texts.</param>
    internal static void AddBibleVerses(string sourcePath, Collection<VerseText> verseTexts)
    {
      // Each element of sqlCommands is one parameter set for this same INSERT, and all of them are
      // passed to RunNonQuerySQLs in one call. The names @1 to @6 must match the placeholders in
      // this statement.
      string sqlString = "INSERT INTO BibleVerse (VerseText,TextType,Sequence,Book,Chapter,Verse) VALUES ( @1, @2, @3, @4, @5, @6)";
      Collection<Collection<SqlCeParameter>> sqlCommands = new Collection<Collection<SqlCeParameter>>();
      sourcePath = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
      foreach (VerseText verse in verseTexts)
      {
        // Sequence starts again at 0 for each verse. For example, a verse with three parts is
        // stored with Sequence 0, 1 and 2, which is the order the read methods return.
        int i = 0;
        foreach (TextPart textPart in verse.TextParts)
        {
          Collection<SqlCeParameter> parameters = new Collection<SqlCeParameter>();
          // The NText size comes from the part's text length, so a part with null Text throws here
          // before anything is written.
          parameters.Add(new SqlCeParameter("@1", SqlDbType.NText, textPart.Text.Length) { Value = textPart.Text });
          parameters.Add(new SqlCeParameter("@2", SqlDbType.Int, 4) { Value = (int)textPart.TextType });
          parameters.Add(new SqlCeParameter("@3", SqlDbType.Int, 4) { Value = i });
          parameters.Add(new SqlCeParameter("@4", verse.Location.Book) { DbType = DbType.Int32 });
          parameters.Add(new SqlCeParameter("@5", verse.Location.Chapter) { DbType = DbType.Int32 });
          parameters.Add(new SqlCeParameter("@6", verse.Location.Verse) { DbType = DbType.Int32 });
          sqlCommands.Add(parameters);
          ++i;
        }
      }

      SqlCeDataManagerSupport.RunNonQuerySQLs(sourcePath, sqlString, sqlCommands);
    }

    /// <summary>Adds new verse to the Bible source.</summary>
    /// <param name="sourcePath">The Bible source .btx path.</param>
    /// <param name="verseCode">The verse location.</param>
    /// <param name="text">The text of the verse.</param>
    internal static void AddBibleVerse(string sourcePath, string verseCode, string text)
    {
      sourcePath = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
      // The location is built from the code string by VerseNumber, and the row is then written as
      // in the overload that takes a VerseNumber.
      VerseNumber verseNumber = new VerseNumber(verseCode);
      string sqlString = "INSERT INTO BibleVerse (VerseText,TextType,Sequence,Book,Chapter,Verse) VALUES ( @1, @2, @3, @4, @5, @6)";
      Collection<SqlCeParameter> parameters = new Collection<SqlCeParameter>();
      parameters.Add(new SqlCeParameter("@1", SqlDbType.NText, text.Length) { Value = text });
      parameters.Add(new SqlCeParameter("@2", SqlDbType.Int, 4) { Value = (int)TextPartType.Text });
      parameters.Add(new SqlCeParameter("@3", SqlDbType.Int, 4) { Value = 0 });
      parameters.Add(new SqlCeParameter("@4", verseNumber.Book) { DbType = DbType.Int32 });
      parameters.Add(new SqlCeParameter("@5", verseNumber.Chapter) { DbType = DbType.Int32 });
      parameters.Add(new SqlCeParameter("@6", verseNumber.Verse) { DbType = DbType.Int32 });

      SqlCeDataManagerSupport.RunNonQuerySQL(sourcePath, sqlString, parameters);
    }

    /// <summary>Adds the bible verse to the database.</summary>
    /// <param name="sourcePath">The Bible source .btx path.</param>
    /// <param name="verseText">The verse to save.</param>
    internal static void AddBibleVerse(string sourcePath, VerseText verseText)
    {
      // The parameter is reused to hold the connection string built from the path.
      sourcePath = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
      string sqlString = "INSERT INTO BibleVerse (VerseText,TextType,Sequence,Book,Chapter,Verse) VALUES ( @1, @2, @3, @4, @5, @6)";
      // Parts are numbered from 0 in TextParts order, so reads return them in the same order.
      int i = 0;
      foreach (TextPart textPart in verseText.TextParts)
      {
        Collection<SqlCeParameter> parameters = new Collection<SqlCeParameter>();
        parameters.Add(new SqlCeParameter("@1", SqlDbType.NText, textPart.Text.Length) { Value = textPart.Text });
        parameters.Add(new SqlCeParameter("@2", SqlDbType.Int, 4) { Value = (int)textPart.TextType });
        parameters.Add(new SqlCeParameter("@3", SqlDbType.Int, 4) { Value = i });
        parameters.Add(new SqlCeParameter("@4", verseText.Location.Book) { DbType = DbType.Int32 });
        parameters.Add(new SqlCeParameter("@5", verseText.Location.Chapter) { DbType = DbType.Int32 });
        parameters.Add(new SqlCeParameter("@6", verseText.Location.Verse) { DbType = DbType.Int32 });
        i++;
        // Each part is written by its own RunNonQuerySQL call, with no TransactionScope around the
        // loop as there is in UpdateBibleVerse. Existing rows for the verse are kept.
        SqlCeDataManagerSupport.RunNonQuerySQL(sourcePath, sqlString, parameters);
      }
    }

    /// <summary>Deletes the verse from the database.</summary>
    /// <param name="sourcePath">The Bible source .btx path.</param>
    /// <param name="verseNumber">The verse number.</param>
    /// <exception cref="System.ArgumentNullException">verseNumber</exception>
    /// <exception cref="System.ArgumentException">verse not defined</exception>
    internal static void DeleteVerse(string sourcePath, VerseNumber verseNumber)
    {
      // Unlike the read methods, a missing argument throws here instead of returning null.
      if (verseNumber == null)
      {
        throw new ArgumentNullException("verseNumber");
      }

      // All three parts are required, so this method cannot delete a whole chapter or book.
      if (!verseNumber.Book.HasValue || !verseNumber.Chapter.HasValue || !verseNumber.Verse.HasValue)
      {
        throw new ArgumentException(Resources.VerseNotDefinedError);
      }

      string conString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);

      // If ExecuteNonQuery throws, Complete is not reached and disposing the scope rolls the
      // transaction back.
      using (TransactionScope tran = new TransactionScope())
      {
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          string commandText =
            "DELETE BibleVerse " +
            "WHERE Book=@1 AND Chapter=@2 AND Verse=@3";
          SqlCeCommand cmd = new SqlCeCommand(commandText, con);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@1", verseNumber.Book);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@2", verseNumber.Chapter);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@3", verseNumber.Verse);
          
          con.Open();
          // Every part row of the verse is removed, whatever its Sequence or TextType.
          cmd.ExecuteNonQuery();
          tran.Complete();
          con.Close();
        }
      }
    }

    /// <summary>Updates the Bible verse.</summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="verseText">The verse text.</param>
    /// <exception cref="System.ArgumentNullException">
    /// verseText
    /// or
    /// Location
    /// </exception>
    internal static void UpdateBibleVerse(string sourcePath, VerseText verseText)
    {
      // Missing arguments throw, which matches DeleteVerse rather than the read methods.
      if (verseText == null)
      {
        throw new ArgumentNullException("verseText");
      }

      if (verseText.Location == null)
      {
        throw new ArgumentNullException("verseText", "Location");
      }

      string conString = SqlCeDataManagerSupport.CreateConnectionString(sourcePath);

      // The delete and the inserts share one scope and one connection, and Complete is reached
      // only after every statement succeeds. If an insert throws, the scope is disposed without
      // Complete and the delete is rolled back with it.
      using (TransactionScope tran = new TransactionScope())
      {
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          string commandText =
            "DELETE BibleVerse " +
            "WHERE Book=@1 AND Chapter=@2 AND Verse=@3";
          SqlCeCommand cmd = new SqlCeCommand(commandText, con);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@1", verseText.Location.Book);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@2", verseText.Location.Chapter);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@3", verseText.Location.Verse);
          
          con.Open();
          // This removes all existing parts of the verse before the new ones are written, so parts
          // that are no longer in TextParts disappear. An empty TextParts leaves the verse with no
          // rows.
          cmd.ExecuteNonQuery();
          // The same command object is reused for the inserts. Clearing the parameters at the top
          // of the loop also drops the three DELETE parameters, whose names @1 to @3 would
          // otherwise clash.
          cmd.CommandText = "INSERT INTO BibleVerse (VerseText,TextType,Sequence,Book,Chapter,Verse) VALUES ( @1, @2, @3, @4, @5, @6)";

          // Sequence is renumbered from 0 in TextParts order, whatever numbering the rows had
          // before.
          int i = 0;
          foreach (TextPart textPart in verseText.TextParts)
          {
            cmd.Parameters.Clear();
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@1", textPart.Text);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@2", (int)textPart.TextType);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@3", i);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@4", verseText.Location.Book);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@5", verseText.Location.Chapter);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@6", verseText.Location.Verse);
            i++;
            cmd.ExecuteNonQuery();
          }

          tran.Complete();
          con.Close();
        }
      }
    }

    /// <summary>Finds the available Bibles from the given paths.</summary>
    /// <param name="searchPaths">The search paths.</param>
    /// <returns>The available Bible texts.</returns>
    internal static Collection<BibleInfo> FindAvailableBibles(Collection<string> searchPaths)
    {
      // The result is null when searchPaths is null or none of the folders exists, and an empty
      // collection when a folder exists but has no readable Bible.
      Collection<BibleInfo> availableBibles = null;

      if (searchPaths != null)
      {
        foreach (string searchPath in searchPaths)
        {
          DirectoryInfo dinfo = new DirectoryInfo(searchPath);

          if (dinfo.Exists)
          {
            // The search recurses into every subfolder of the path.
            FileInfo[] files = dinfo.GetFiles("*.btx", SearchOption.AllDirectories);
            // ReadBibleInfo runs in parallel and may upgrade or delete files as a side effect. Any
            // exception it throws reaches the caller wrapped in an AggregateException by PLINQ.
            var bibles = from file in files.AsParallel() select ReadBibleInfo(file.FullName);
            // Sorting by Language and then Title happens within each search path. Results for
            // several paths are appended in path order and are not sorted again as a whole.
            var sortedBibles = from bible in bibles where bible != null orderby bible.Language, bible.Title select bible;
            if (availableBibles == null)
            {
              availableBibles = new Collection<BibleInfo>();
            }

            foreach (BibleInfo b in sortedBibles)
            {
              if (b != null)
              {
                availableBibles.Add(b);
              }
            }
          }
        }
      }

      return availableBibles;
    }

    /// <summary>Saves the bible information.</summary>
    /// <param name="bible">The bible source resource.</param>
    /// <exception cref="System.ArgumentNullException">bible</exception>
    internal static void SaveBibleInformation(BibleInfo bible)
    {
      // A null Bible throws instead of returning silently.
      if (bible == null)
      {
        throw new ArgumentNullException("bible");
      }

      // The database file, its folder and its schema are created when the file does not exist yet,
      // so this method can start a new Bible source.
      string conString = CheckDbExistAndCreateConnectionString(bible.SourcePath, true);

      // Complete is called only after the connection block ends without an exception, so a failed
      // insert rolls back the deletes as well.
      using (TransactionScope scope = new TransactionScope())
      {
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          Collection<SqlCeParameter> parameters = new Collection<SqlCeParameter>();
          SqlCeCommand cmd = new SqlCeCommand();
          cmd.Connection = con;
          con.Open();

          // All existing metadata rows are removed and written again from the BibleInfo.
          // BibleVerse rows are left untouched.
          cmd.CommandText = "DELETE ResourceInfo";
          cmd.ExecuteNonQuery();
          cmd.CommandText = "DELETE BibleBook";
          cmd.ExecuteNonQuery();
          cmd.CommandText = "DELETE BookGroup";
          cmd.ExecuteNonQuery();
          cmd.Parameters.AddRange(parameters.ToArray());
          // The column list has to match the ResourceInfo table created in CreateNewDatabase and
          // the SELECT in ReadBibleInfo.
          cmd.CommandText = "INSERT INTO ResourceInfo (Title, Code, VerseName, ChapterName, PsalmName, Language, NumberingType, BibleInfoText, Copyright, AlternativeFontName, Version, ExProperties) VALUES ( @Title, @Code, @VerseName, @ChapterName, @PsalmName, @Language, @NumberingType, @BibleInfoText, @Copyright, @AlternativeFontName, @Version, @ExProperties)";
          cmd.Parameters.Clear();
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Title", bible.Title);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Code", bible.Code);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@VerseName", bible.VerseName);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@ChapterName", bible.ChapterName);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@PsalmName", bible.PsalmName);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Language", bible.Language);
          // NumberingType is stored as an int, and ReadBibleInfo reads it back with GetInt16 to
          // match the smallint column.
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@NumberingType", (int)bible.NumberingType);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@BibleInfoText", bible.BibleInfoText);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Copyright", bible.Copyright);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@AlternativeFontName", bible.AlternativeFontName);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Version", bible.Version);
          SqlCeDataManagerSupport.AddSqlParameter(cmd, "@ExProperties", bible.ExtendedProperties);
          cmd.ExecuteNonQuery();

          // TypeName has a UNIQUE constraint in the schema, so two groups with the same TypeName
          // make this insert fail and the whole save is rolled back.
          cmd.CommandText = "INSERT INTO BookGroup (Name, TypeName) VALUES ( @Name, @TypeName)";
          foreach (BibleBookGroup bibleBookGroup in bible.BibleBookGroups)
          {
            cmd.Parameters.Clear();
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@Name", bibleBookGroup.Name);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@TypeName", bibleBookGroup.TypeName);
            cmd.ExecuteNonQuery();
          }

          cmd.CommandText = "INSERT INTO BibleBook (BookCode, ShortName, BookInfoText, FullName, GroupTypeName) VALUES ( @BookCode, @ShortName, @BookInfoText, @FullName, @GroupTypeName)";
          // BookCode is the primary key, and ShortName and FullName are unique, so duplicates
          // among the books also roll back the save.
          foreach (BibleBook bibleBook in bible.BibleBooks)
          {
            cmd.Parameters.Clear();
            // Book.Value throws when a book's Code has no book number.
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@BookCode", bibleBook.Code.Book.Value);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@ShortName", bibleBook.ShortName);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@BookInfoText", bibleBook.BookInfoText);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@FullName", bibleBook.FullName);
            SqlCeDataManagerSupport.AddSqlParameter(cmd, "@GroupTypeName", bibleBook.GroupTypeName);
            cmd.ExecuteNonQuery();
          }
        }

        scope.Complete();
      }
    }
    #endregion

    #region Private Methods

    /// <summary>Reads Bible information from the given path.</summary>
    /// <param name="bibleDbPath">The Bible database path.</param>
    /// <param name="upgradeIfOld">if set to <c>true</c> to upgrade resource if old.</param>
    /// <returns>The Bible information.</returns>
    private static BibleInfo ReadBibleInfo(string bibleDbPath, bool upgradeIfOld = true)
    {
      // This runs once per .btx file found by FindAvailableBibles, on a parallel thread, so it
      // must not depend on shared state.
      string conString = SqlCeDataManagerSupport.CreateConnectionString(bibleDbPath);
      BibleInfo bible = null;
      string commandText = "SELECT Title, Code, VerseName, ChapterName, PsalmName, Language, NumberingType, BibleInfoText, Copyright, AlternativeFontName, Version, ExProperties FROM ResourceInfo";
      
      try
      {
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          SqlCeCommand cmd = new SqlCeCommand(commandText, con);
          con.Open();
          using (var reader = cmd.ExecuteReader())
          {
            // Only the first ResourceInfo row is read. If the table is empty, bible stays null and
            // the file is left out of the list of available Bibles.
            if (reader.Read())
            {
              bible = new BibleInfo(bibleDbPath);
              bible.Title = SqlCeDataManagerSupport.GetString(reader, "Title");
              bible.Code = SqlCeDataManagerSupport.GetString(reader, "Code");
              bible.VerseName = SqlCeDataManagerSupport.GetString(reader, "VerseName");
              bible.ChapterName = SqlCeDataManagerSupport.GetString(reader, "ChapterName");
              bible.PsalmName = SqlCeDataManagerSupport.GetString(reader, "PsalmName");
              bible.NumberingType = (NumberingType)SqlCeDataManagerSupport.GetInt16(reader, "NumberingType");
              bible.BibleInfoText = SqlCeDataManagerSupport.GetString(reader, "BibleInfoText");
              bible.AlternativeFontName = SqlCeDataManagerSupport.GetString(reader, "AlternativeFontName");
              bible.Copyright = SqlCeDataManagerSupport.GetString(reader, "Copyright");
              bible.Language = SqlCeDataManagerSupport.GetString(reader, "Language");
              bible.Version = SqlCeDataManagerSupport.GetVersion(reader, "Version");
              bible.ExtendedProperties.ParsePropertyString(SqlCeDataManagerSupport.GetString(reader, "ExProperties"));
              // Groups and books are each read on their own connection. Their failures arrive as
              // SourceReadingException, which the catch blocks below do not handle, so they
              // propagate to the caller.
              bible.BibleBookGroups = ReadBookGroups(bibleDbPath);
              bible.BibleBooks = ReadBibleBooks(bibleDbPath, bible);
            }
          }

          con.Close();
        }

        // The version upgrade runs after the reading connection has been disposed, and it may
        // change bible.Version.
        UpgradeResourceVersion(conString, bible);
      }
      catch(SqlCeInvalidDatabaseFormatException)
      {
        // Updgrade database
        if (upgradeIfOld) 
        {
          SqlCeDataManagerSupport.UpgradeDatabase(bibleDbPath);  
          // The retry passes false, so a file that is still in an invalid format after one upgrade
          // is deleted instead of being upgraded again without end.
          return ReadBibleInfo(bibleDbPath, false); 
        }
        else
        {
          // The file is removed from disk and reported as null, so it no longer appears in later
          // scans.
          File.Delete(bibleDbPath);
          return null;
        }
      }
      catch(SqlCeException ex)
      {
        // A file that is not a database (SQLite's code 26) is deleted and reported as null. Any
        // other engine error, such as a locked file, is wrapped and rethrown.
        if (ex.ErrorCode == 26)
        {
          File.Delete(bibleDbPath);
          return null;
        }
        
        // Other engine errors stop the scan, and FindAvailableBibles passes them on inside an
        // AggregateException.
        throw new SourceReadingException("Could not read Bible source.", ex);
      }

      return bible;
    }

    /// <summary>Reads the Bible books.</summary>
    /// <param name="bibleDbPath">The Bible database path.</param>
    /// <param name="bible">The Bible info.</param>
    /// <returns>
    /// Collection of bible books.
    /// </returns>
    private static Collection<BibleBook> ReadBibleBooks(string bibleDbPath, BibleInfo bible)
    {
      string conString = SqlCeDataManagerSupport.CreateConnectionString(bibleDbPath);
      Collection<BibleBook> bibleBooks = new Collection<BibleBook>();
      // ChapterCount is the highest chapter number that has rows in BibleVerse. For example, rows
      // in chapters 1 to 50 of book 1 give 50. The inner join leaves out any book that has no
      // verse rows.
      string commandText = 
          "SELECT BookCode, ShortName, BookInfoText, FullName, GroupTypeName, Cptrs.ChapterCount " +
          "FROM BibleBook, " +
          "(SELECT Book, MAX(Chapter) AS ChapterCount FROM BibleVerse GROUP BY Book) Cptrs " +
          "WHERE cptrs.Book = BibleBook.BookCode";
      
      try
      {
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          SqlCeCommand cmd = new SqlCeCommand(commandText, con);
          con.Open();
          using (var reader = cmd.ExecuteReader())
          {
            while (reader.Read())
            {
              BibleBook bibleBook = new BibleBook();
              bibleBook.ShortName = SqlCeDataManagerSupport.GetString(reader, "ShortName");
              bibleBook.FullName = SqlCeDataManagerSupport.GetString(reader, "FullName");
              bibleBook.BookInfoText = SqlCeDataManagerSupport.GetString(reader, "BookInfoText");
              bibleBook.GroupTypeName = SqlCeDataManagerSupport.GetString(reader, "GroupTypeName");
              // The code of a book holds only its book number, with chapter and verse set to null.
              bibleBook.Code = new VerseNumber(SqlCeDataManagerSupport.GetInt32(reader, "BookCode"), null, null);
              bibleBook.ChapterCount = SqlCeDataManagerSupport.GetInt32(reader, "ChapterCount");
              // Each book keeps a reference back to the BibleInfo it belongs to.
              bibleBook.Bible = bible;
              bibleBooks.Add(bibleBook);
            }
          }

          con.Close();
        }
      }
      catch (SqlCeException ex)
      {
        // Engine errors are wrapped, so ReadBibleInfo passes them on instead of treating them as
        // an unreadable file.
        throw new SourceReadingException(Resources.CouldNotReadBibleBooksListError, ex);
      }

      return bibleBooks;
    }

    /// <summary>Reads the book groups.</summary>
    /// <param name="bibleDbPath">The Bible database path.</param>
    /// <returns>
    /// Collection of book groups.
    /// </returns>
    private static Collection<BibleBookGroup> ReadBookGroups(string bibleDbPath)
    {
      string conString = SqlCeDataManagerSupport.CreateConnectionString(bibleDbPath);
      Collection<BibleBookGroup> bookGroups = new Collection<BibleBookGroup>();
      // Groups are returned in the order the engine delivers them, since there is no ORDER BY.
      string commandText = "SELECT Name, TypeName FROM BookGroup";
      try
      {
        using (SqlCeConnection con = new SqlCeConnection(conString))
        {
          SqlCeCommand cmd = new SqlCeCommand(commandText, con);
          con.Open();
          using (var reader = cmd.ExecuteReader())
          {
            while (reader.Read())
            {
              BibleBookGroup bookGroup = new BibleBookGroup(
                SqlCeDataManagerSupport.GetString(reader, "Name"), 
                SqlCeDataManagerSupport.GetString(reader, "TypeName"));

              bookGroups.Add(bookGroup);
            }
          }

          con.Close();
        }
      }
      catch (SqlCeException ex)
      {
        // As with the books, this wrapped exception is passed on by ReadBibleInfo and is not
        // handled there.
        throw new SourceReadingException(Resources.CouldNotReadBibleBookGroupsError, ex);
      }

      return bookGroups;
    }

    /// <summary>Checks the database path exists and creates new connection string.</summary>
    /// <param name="sourcePath">The source type and path.</param>
    /// <param name="createIfNotExist">Optinal parameter that indicates whether to create new empty database.</param>
    /// <returns>
    /// The newly created connection string of the data source.
    /// </returns>
    private static string CheckDbExistAndCreateConnectionString(string sourcePath, bool createIfNotExist = false)
    {
      // An empty path is reported as ArgumentNullException, the same as a null path.
      if (string.IsNullOrEmpty(sourcePath))
      {
        throw new ArgumentNullException("sourcePath");
      }

      // When the file is missing and createIfNotExist is false, nothing is created and a
      // connection string is still returned, so the failure shows up only when a connection is
      // opened.
      if (!File.Exists(sourcePath))
      {
        if (createIfNotExist)
        {
          // Create the destination directory and create database.
          Directory.CreateDirectory(Path.GetDirectoryName(sourcePath));

          // CreateNewDatabase is called only when the file does not exist, which CreateDatabase
          // requires before it can create the file.
          CreateNewDatabase(SqlCeDataManagerSupport.CreateConnectionString(sourcePath));
        }
      }

      return SqlCeDataManagerSupport.CreateConnectionString(sourcePath);
    }
    
    /// <summary>Creates the new database.</summary>
    /// <param name="connectionString">The connection string.</param>
    private static void CreateNewDatabase(string connectionString)
    {
      // The engine creates an empty database file first, and the tables are then added to it by
      // the commands below.
      SqlCeEngine engine = new SqlCeEngine(connectionString);
      engine.CreateDatabase();

      Collection<string> sqlCommands = new Collection<string>();

      // These columns match the INSERT in SaveBibleInformation and the SELECT in ReadBibleInfo.
      // ResType is the one column the code never sets, so it keeps its default.
      sqlCommands.Add("CREATE TABLE [ResourceInfo] \r\n(\r\n  [Title] nvarchar(255) NOT NULL  \r\n, [Code] nvarchar(20) NULL  \r\n, [VerseName] nvarchar(150) NULL  "
                      + "\r\n, [ChapterName] nvarchar(150) NULL  \r\n, [PsalmName] nvarchar(150) NULL   \r\n, [NumberingType] smallint  NULL  "
                      + "\r\n, [BibleInfoText] ntext NULL \r\n, [AlternativeFontName] nvarchar(255)\r\n"
                      + "\r\n, [Copyright] nvarchar(4000) NULL  \r\n, [Language] nvarchar(20) NULL"
                      + "\r\n, [Version] nvarchar(24) NULL  \r\n, [ExProperties] nvarchar(4000) NULL   \r\n"
                      + ", [ResType] nvarchar(50) NOT NULL DEFAULT 'Bible'\r\n);");
      sqlCommands.Add("CREATE TABLE [BibleBook] \r\n(\r\n  [BookCode] int  NOT NULL  \r\n, [ShortName] nvarchar(500) NOT NULL  "
                      + "\r\n, [FullName] nvarchar(255) NOT NULL\r\n"
                      + ", [BookInfoText] ntext NULL\r\n, [GroupTypeName] nvarchar(50) NULL  \r\n);");
      // Book, Chapter, Verse and Sequence are NOT NULL, so every inserted part needs a complete
      // location. VerseText is capped at 4000 characters per row.
      sqlCommands.Add("CREATE TABLE [BibleVerse] \r\n(\r\n  [Book] int  NOT NULL  \r\n, [Chapter] int  NOT NULL  "
                      + "\r\n, [Verse] int  NOT NULL  \r\n, [VerseText] nvarchar(4000) NULL  \r\n, [Sequence] int NOT NULL  "
                      + "\r\n, [TextType] int NOT NULL DEFAULT 0 \r\n);");
      sqlCommands.Add("CREATE TABLE [BookGroup] \r\n(\r\n  [Name] nvarchar(255) NOT NULL  \r\n, [TypeName] nvarchar(50) NOT NULL  \r\n);");
      // Making BookCode the primary key means each book number can appear only once in BibleBook.
      sqlCommands.Add("ALTER TABLE [BibleBook] ADD CONSTRAINT [PK_BibleBook] PRIMARY KEY ([BookCode]);");
      sqlCommands.Add("ALTER TABLE [BibleBook] ADD CONSTRAINT [UQ__BibleBook__000000000000007C] UNIQUE NONCLUSTERED ([BookCode]);");
      sqlCommands.Add("ALTER TABLE [BibleBook] ADD CONSTRAINT [UQ__BibleBook__0000000000000081] UNIQUE NONCLUSTERED ([ShortName]);");
      sqlCommands.Add("ALTER TABLE [BibleBook] ADD CONSTRAINT [UQ__BibleBook__0000000000000086] UNIQUE NONCLUSTERED ([FullName]);");
      sqlCommands.Add("ALTER TABLE [BookGroup] ADD CONSTRAINT [UQ__BookGroup__0000000000000093] UNIQUE NONCLUSTERED ([TypeName]);");
      sqlCommands.Add("CREATE NONCLUSTERED INDEX IDX_BibleBook_BookCode ON BibleBook(BookCode);");
      // This index covers the Book, Chapter and Verse filters used by the read, delete and update
      // methods.
      sqlCommands.Add("CREATE NONCLUSTERED INDEX IDX_BibleVerse_VerseLocation ON BibleVerse(Book, Chapter, Verse);");
      sqlCommands.Add("CREATE NONCLUSTERED INDEX IDX_BibleVerse_Sequence ON BibleVerse(Sequence);");
      sqlCommands.Add("CREATE NONCLUSTERED INDEX IDX_BibleVerse_VerseText ON BibleVerse(VerseText);");
      // Any failure while building the schema is wrapped as SourceReadingException; the empty
      // database file created above is not removed here.
      try
      {
        SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, sqlCommands);
      }
      catch (Exception ex)
      {
        throw new SourceReadingException("Bible source creation error", ex);
      }
    }

    /// <summary>Updates resource version if old.</summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="resourceInfo">The resource information.</param>
    private static void UpgradeResourceVersion(string connectionString, BibleInfo resourceInfo)
    {
      try
      {
        if (resourceInfo != null)
        {
          if (resourceInfo.Version == new Version(1, 10, 0, 0))
          {
            // The version is changed in memory before the SQL runs, and the catch block below
            // overwrites it if the SQL fails.
            resourceInfo.Version = new Version(1, 20, 0, 0);

            Collection<string> sqlCommands = new Collection<string>();

            sqlCommands.Add("CREATE NONCLUSTERED INDEX IDX_BibleBook_BookCode ON BibleBook(BookCode);");
            sqlCommands.Add("CREATE NONCLUSTERED INDEX IDX_BibleVerse_VerseLocation ON BibleVerse(Book, Chapter, Verse);");
            sqlCommands.Add("CREATE NONCLUSTERED INDEX IDX_BibleVerse_Sequence ON BibleVerse(Sequence);");
            sqlCommands.Add("CREATE NONCLUSTERED INDEX IDX_BibleVerse_VerseText ON BibleVerse(VerseText);");
            sqlCommands.Add("UPDATE ResourceInfo SET Version = '1.20.0.0'");

            SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, sqlCommands);
          }
        }
      }
      catch
      {
        try
        {
          resourceInfo.Version = new Version(1, 10, 0, 1);

          Collection<string> sqlCommands = new Collection<string>();
          sqlCommands.Add("UPDATE ResourceInfo SET Version = '1.10.0.1'");

          // A failure of this fallback is ignored too, so reading a Bible never fails because of
          // the version upgrade.
          SqlCeDataManagerSupport.RunNonQuerySQL(connectionString, sqlCommands);
        }
        catch
      {
      }
      }
    }

    /// <summary>Deletes the source file from the path.</summary>
    /// <param name="searchPaths">The search paths.</param>
    /// <param name="name">The name of the file.</param>
    internal static void DeleteSourceFile(Collection<string> searchPaths, string name)
    {
      // Without search paths, name is used as a full file path only when it is rooted. A relative
      // name does nothing.
      if (searchPaths == null)
      {
        if (Path.IsPathRooted(name))
        {
          try
          {
            File.Delete(name);
          }
          catch
          {
          }
        }
        else
        {
          return;          
        }
      }

      if (searchPaths != null)
      {
        foreach (string searchPath in searchPaths)
        {
          DirectoryInfo dinfo = new DirectoryInfo(searchPath);

          if (dinfo.Exists)
          {
            // The name is given without the extension. Every match in every search path and its
            // subfolders is deleted, not just the first.
            FileInfo[] files = dinfo.GetFiles(string.Format("{0}.btx", name), SearchOption.AllDirectories);
            foreach (FileInfo f in files)
            {
              // GetFiles treats * and ? in name as wildcards, so this exact, case-insensitive
              // comparison keeps only files named exactly name.btx.
              if (Path.GetFileName(f.FullName).Equals(string.Format("{0}.btx", name), StringComparison.OrdinalIgnoreCase))
              {
                try
                {
                  // A file that cannot be deleted, for example because it is in use, is skipped
                  // without an error and the loop goes on.
                  File.Delete(f.FullName);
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
    #endregion
  }
}
