using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Bible.Common;
using Bible.Common.Resource;
using Bible.Data.Common;
using Source.BibleData.Resource;

namespace Source.BibleData
{
  /// <summary>
  /// A Bible translation: its file (&lt;root&gt;\Bibles\&lt;Code&gt;.btx), information, books and
  /// groups, and the ways to read, search and write its text.
  /// </summary>
  [Serializable]
  public class BibleInfo : IStudyResource
  {
    /// <summary>
    /// Folder under the application root that holds the .btx files, searched recursively.
    /// </summary>
    internal const string BIBLESFOLDER = "Bibles";

    private const string OLDTESTAMENTNAMEKEY = "OldTestamentName";
    private const string NEWTESTAMENTNAMEKEY = "NewTestamentName";
    private const string APOCRYPHANAMEKEY = "ApocryphaName";

    /// <summary>
    /// The Bibles found by the last scan; dropped on every change, so the next
    /// FindAvailableBibles call scans the folder again.
    /// </summary>
    private static Collection<BibleInfo> _availableBiblesCache;

    /// <summary>
    /// Occurs when a Bible is added, updated or deleted.
    /// </summary>
    public static event AvailableResourcesChangedEventHandler AvailableResourcesChanged;

    /// <summary>
    /// A new Bible, not saved yet.
    /// </summary>
    public BibleInfo()
    {
      this.Type = "Bible";
      this.Version = new Version(1, 20, 0, 0);
      this.ExtendedProperties = new ExtendedPropertyCollection();
      this.BibleBooks = new Collection<BibleBook>();
      this.BibleBookGroups = new Collection<BibleBookGroup>();
    }

    public BibleInfo(string sourcePath)
      : this()
    {
      this.SourcePath = sourcePath;
    }

    #region Properties

    /// <summary>
    /// The file of the Bible; empty until it is first saved.
    /// </summary>
    [XmlIgnore]
    public string SourcePath { get; private set; }

    public string Title { get; set; }

    public string Code { get; set; }

    public string VerseName { get; set; }

    public string ChapterName { get; set; }

    public string PsalmName { get; set; }

    /// <summary>
    /// Kept in the extended properties, as the file has no column for it.
    /// </summary>
    public string OldTestamentName
    {
      get { return GetExtendedProperty(OLDTESTAMENTNAMEKEY); }
      set { ExtendedProperties[OLDTESTAMENTNAMEKEY] = value; }
    }

    /// <summary>
    /// Kept in the extended properties, as the file has no column for it.
    /// </summary>
    public string NewTestamentName
    {
      get { return GetExtendedProperty(NEWTESTAMENTNAMEKEY); }
      set { ExtendedProperties[NEWTESTAMENTNAMEKEY] = value; }
    }

    /// <summary>
    /// Kept in the extended properties, as the file has no column for it.
    /// </summary>
    public string ApocryphaName
    {
      get { return GetExtendedProperty(APOCRYPHANAMEKEY); }
      set { ExtendedProperties[APOCRYPHANAMEKEY] = value; }
    }

    public NumberingType NumberingType { get; set; }

    public string BibleInfoText { get; set; }

    public string Copyright { get; set; }

    public string AlternativeFontName { get; set; }

    /// <summary>
    /// Two-letter language code, e.g. "en".
    /// </summary>
    public string Language { get; set; }

    public Version Version { get; set; }

    /// <summary>
    /// "Bible".
    /// </summary>
    public string Type { get; set; }

    [XmlIgnore]
    public ExtendedPropertyCollection ExtendedProperties { get; private set; }

    [XmlIgnore]
    public Collection<BibleBook> BibleBooks { get; set; }

    [XmlIgnore]
    public Collection<BibleBookGroup> BibleBookGroups { get; set; }

    #endregion

    #region Static methods

    /// <summary>
    /// The Bibles installed under &lt;root&gt;\Bibles; null when that folder does not exist.
    /// </summary>
    public static Collection<BibleInfo> FindAvailableBibles()
    {
      if (_availableBiblesCache == null || _availableBiblesCache.Count == 0)
      {
        _availableBiblesCache = BibleManager.FindAvailableBibles(GetBibleFolders());
      }

      return _availableBiblesCache;
    }

    /// <summary>
    /// The translations the user chose, leading translation first; never null.
    /// </summary>
    public static Collection<BibleInfo> GetSelectedBibles()
    {
      return CommonFunctions.GetObjectFromSettingsBucket<Collection<BibleInfo>>("SelectedBibles") ?? new Collection<BibleInfo>();
    }

    /// <summary>
    /// The first of the chosen translations, or null.
    /// </summary>
    public static BibleInfo GetLeadingTranslation()
    {
      return GetSelectedBibles().FirstOrDefault();
    }

    /// <summary>
    /// The verses that hold the words of the search, in Bible order.
    /// </summary>
    /// <exception cref="SourceReadingException">The search failed.</exception>
    public static Collection<VerseText> Search(BibleSearchParameters searchParameters)
    {
      return BibleManager.Search(searchParameters);
    }

    /// <summary>
    /// Deletes a Bible given by its file path, or by its file name (with or without ".btx") in
    /// the Bibles folder, and tells the listeners.
    /// </summary>
    public static void DeleteSourceFile(string fileName)
    {
      if (string.IsNullOrEmpty(fileName))
      {
        return;
      }

      string name = fileName.EndsWith(".btx", StringComparison.OrdinalIgnoreCase) ? fileName.Substring(0, fileName.Length - 4) : fileName;
      BibleInfo deleted = _availableBiblesCache == null ? null : _availableBiblesCache.FirstOrDefault(
        b => b.SourcePath.Equals(fileName, StringComparison.OrdinalIgnoreCase) ||
             Path.GetFileNameWithoutExtension(b.SourcePath).Equals(name, StringComparison.OrdinalIgnoreCase));

      if (Path.IsPathRooted(fileName))
      {
        BibleManager.DeleteSourceFile(null, fileName);
      }
      else
      {
        BibleManager.DeleteSourceFile(GetBibleFolders(), name);
      }

      NotifyNumberOfAvailableResourcesChanged(ResourceChangeType.Deleted, deleted);
    }

    /// <summary>
    /// Reads a typed reference such as "John 3:16", "1 Kor. 13:4-7", "Gen 1", "Ps 23:1, 4-6" or
    /// "John 3:16-4:2" with the book names of the chosen, else the installed, Bibles; null when
    /// it names no known book or holds no numbers.
    /// </summary>
    public static VerseRangeCollection ParseTypedVerseText(string text)
    {
      Match reference = Regex.Match(text ?? string.Empty, @"^\s*(?<book>.*?[^\d\s][^\d]*?)\.?\s*(?<numbers>\d[\d\s.:,\-–]*)$");
      if (!reference.Success)
      {
        return null;
      }

      string bookName = reference.Groups["book"].Value.Replace(" ", string.Empty).TrimEnd('.');
      BibleBook book = GetSelectedBibles().Concat(FindAvailableBibles() ?? new Collection<BibleInfo>())
        .SelectMany(b => b.BibleBooks)
        .FirstOrDefault(b => b.Code != null && (IsBookName(b.ShortName, bookName) || IsBookName(b.FullName, bookName)));
      if (book == null)
      {
        return null;
      }

      // A number after "chapter:verse" (or "chapter.verse") is a verse of that chapter, else a
      // chapter.
      VerseRangeCollection ranges = new VerseRangeCollection();
      int? chapter = null;
      foreach (string part in reference.Groups["numbers"].Value.TrimEnd('.', ',', ' ').Replace(" ", string.Empty).Split(','))
      {
        string[] ends = part.Split('-', '–');
        VerseNumber from = ParseReferenceEnd(book.Code.Book, ends[0], ref chapter);
        VerseNumber to = ends.Length == 2 ? ParseReferenceEnd(book.Code.Book, ends[1], ref chapter) : from;
        if (from == null || to == null || ends.Length > 2)
        {
          return null;
        }

        ranges.Add(new VerseRange(from, to));
      }

      return ranges;
    }

    /// <summary>
    /// Tells the listeners that Bibles were added, updated or deleted; the list is read again on
    /// the next FindAvailableBibles call.
    /// </summary>
    internal static void NotifyNumberOfAvailableResourcesChanged(ResourceChangeType changeType, IStudyResource affectedResource)
    {
      _availableBiblesCache = null;
      AvailableResourcesChangedEventHandler handler = AvailableResourcesChanged;
      if (handler != null)
      {
        handler(new ResourcesChangedEventArgs(changeType, affectedResource));
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Saves the information, books and groups (not the verses). A new Bible gets the file
    /// &lt;root&gt;\Bibles\&lt;Code&gt;.btx, replacing any file of that name.
    /// </summary>
    public void SaveBibleInformation()
    {
      bool newBible = string.IsNullOrEmpty(this.SourcePath);
      if (newBible)
      {
        this.SourcePath = Path.Combine(CommonFunctions.GetApplicationRootFolder(), BIBLESFOLDER, this.Code + ".btx");

        // Without this an import of the same Bible again would add every verse a second time.
        if (File.Exists(this.SourcePath))
        {
          File.Delete(this.SourcePath);
        }
      }

      BibleManager.SaveBibleInformation(this);
      NotifyNumberOfAvailableResourcesChanged(newBible ? ResourceChangeType.Added : ResourceChangeType.Updated, this);
    }

    /// <summary>
    /// Adds the verses to the saved Bible, all or none.
    /// </summary>
    public void AddBibleVerses(Collection<VerseText> verses)
    {
      BibleManager.AddBibleVerses(this.SourcePath, verses);
    }

    /// <summary>
    /// One verse with its parts; null when it is not there or cannot be read.
    /// </summary>
    public VerseText ReadBibleText(VerseNumber verse)
    {
      return BibleManager.ReadVerse(this, verse);
    }

    /// <summary>
    /// The verses of the range (a whole chapter when the end has no verse); null when they
    /// cannot be read.
    /// </summary>
    public Collection<VerseText> ReadBibleText(VerseRange range)
    {
      return BibleManager.ReadVerseRange(this, range);
    }

    /// <summary>
    /// The verses of all ranges in turn; ranges that cannot be read are left out.
    /// </summary>
    public Collection<VerseText> ReadBibleText(VerseRangeCollection ranges)
    {
      Collection<VerseText> result = new Collection<VerseText>();
      foreach (VerseRange range in ranges)
      {
        Collection<VerseText> verses = ReadBibleText(range);
        if (verses != null)
        {
          foreach (VerseText verse in verses)
          {
            result.Add(verse);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Each verse that has parts of the type, holding only those parts, in Bible order.
    /// </summary>
    public Collection<VerseText> GetTextPartsByType(TextPartType textPartType)
    {
      return BibleManager.GetTextPartsByType(this, textPartType);
    }

    /// <summary>
    /// The book of the location, or null.
    /// </summary>
    public BibleBook GetBibleBook(VerseNumber location)
    {
      return location == null || !location.Book.HasValue ? null : GetBibleBook(location.Book.Value);
    }

    /// <summary>
    /// The book with that number, or null.
    /// </summary>
    public BibleBook GetBibleBook(int bookNumber)
    {
      return BibleBooks.FirstOrDefault(b => b.Code != null && b.Code.Book == bookNumber);
    }

    public override string ToString()
    {
      return Title;
    }

    #endregion

    #region Private methods

    private static Collection<string> GetBibleFolders()
    {
      Collection<string> folders = new Collection<string>();
      folders.Add(Path.Combine(CommonFunctions.GetApplicationRootFolder(), BIBLESFOLDER));
      return folders;
    }

    private static bool IsBookName(string name, string typedName)
    {
      return name != null && name.Replace(" ", string.Empty).TrimEnd('.').Equals(typedName, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// "c:v" or "c.v" sets the chapter; a plain number is a verse once a chapter is set, else a
    /// chapter. Null when it is not one of these.
    /// </summary>
    private static VerseNumber ParseReferenceEnd(int? book, string text, ref int? chapter)
    {
      string[] numbers = text.Split(':', '.');
      int first, second;
      if (!int.TryParse(numbers[0], out first) || numbers.Length > 2)
      {
        return null;
      }

      if (numbers.Length == 2)
      {
        if (!int.TryParse(numbers[1], out second))
        {
          return null;
        }

        chapter = first;
        return new VerseNumber(book, first, second);
      }

      return chapter.HasValue ? new VerseNumber(book, chapter, first) : new VerseNumber(book, first);
    }

    private string GetExtendedProperty(string key)
    {
      string value;
      return ExtendedProperties.TryGetValue(key, out value) ? value : null;
    }

    #endregion
  }
}
