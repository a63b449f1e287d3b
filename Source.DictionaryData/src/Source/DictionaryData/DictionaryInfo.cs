using Bible.Data.Common;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Dictionary.Data.Resource;
using Bible.Common;
using Bible.Common.Resource;

namespace Source.DictionaryData
{
  /// <summary>
  /// This class describes a Dictionary source
  /// </summary>
  public class DictionaryInfo : IStudyResource
  {
    /// <summary>
    /// Shared by all callers and refilled only when null or empty; every change notification clears
    /// it, so the next FindAvailableDictionaries call rescans the folder.
    /// </summary>
    private static Collection<DictionaryInfo> _availableDictionariesCache = new Collection<DictionaryInfo>();

    /// <summary>
    /// Folder under the application root that holds all installed .dict files, searched
    /// recursively.
    /// </summary>
    internal const string GLOBALDICTIONARYSFOLDER = "Dict";

    /// <summary>
    /// Occurs when [available resources changed].
    /// </summary>
    public static event AvailableResourcesChangedEventHandler AvailableResourcesChanged;

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>The title.</value>
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the code.
    /// </summary>
    /// <value>The code.</value>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    /// <value>The version.</value>
    public Version Version { get; set; }

    /// <summary>
    /// Gets or sets the language.
    /// </summary>
    /// <value>The language.</value>
    public string Language { get; set; }

    /// <summary>
    /// Gets or sets the copyright.
    /// </summary>
    /// <value>The copyright.</value>
    public object Copyright { get; set; }

    /// <summary>
    /// Gets or sets the type of the book.
    /// </summary>
    /// <value>The type of the book.</value>
    public string Type { get; set; }

    /// <summary>
    /// Gets or sets the source path.
    /// </summary>
    /// <value>The source path.</value>
    public string SourcePath { get; private set; }

    /// <summary>
    /// Gets a collection of user-defined properties.
    /// </summary>
    public ExtendedPropertyCollection ExtendedProperties { get; private set; }


    /// <summary>
    /// Initializes a new instance of the <see cref="DictionaryInfo"/> class.
    /// </summary>
    public DictionaryInfo()
    {
      this.Type = "Dictionary";
      this.Version = new Version(1, 1, 0, 0);
      this.ExtendedProperties = new ExtendedPropertyCollection();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DictionaryInfo"/> class.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>    
    public DictionaryInfo(string sourcePath)
      : this()
    {
      this.SourcePath = sourcePath;
    }

    /// <summary>
    /// Reads all entries in this dictionary
    /// </summary>
    /// <param name="sorted">if set to <c>true</c> [sorted].</param>
    /// <returns>Collection of all entries in this dictionary</returns>
    /// <exception cref="System.ArgumentException">The sourcePath parameter cannot be null or an empty string. </exception>
    /// <exception cref="Bible.Data.Common.SourceReadingException"></exception>
    public Collection<string> ReadAllEntries(bool sorted = true)
    {
      return DictionaryManager.GetAllEntries(this.SourcePath, sorted);
    }

    /// <summary>
    /// Reads the entry explanation.
    /// </summary>
    /// <param name="entry">The entry.</param>
    public string ReadEntryExplanation(string entry)
    {
      return DictionaryManager.ReadEntryExplanation(this.SourcePath, entry);
    }

    /// <summary>
    /// Saves dictionary document to disk.
    /// </summary>
    public void SaveDictionaryInfo()
    {
      // A missing source path means this dictionary has never been saved; it is given a path from
      // its code, e.g. code "ABC" becomes "<root>\Dict\ABC.dict", and listeners are told it was
      // added rather than updated.
      bool isNew = false;
      if (string.IsNullOrEmpty(this.SourcePath))
      {
        this.SourcePath = System.IO.Path.Combine(CommonFunctions.GetApplicationRootFolder(), GLOBALDICTIONARYSFOLDER, this.Code + ".dict");
        isNew = true;
      }

      // Creates the database file when absent and rewrites its single info row before listeners
      // are notified.
      DictionaryManager.SaveDictionaryInfo(this);
      NotifyNumberOfAvailableResourcesChanged(
        isNew ? ResourceChangeType.Added : ResourceChangeType.Updated, this);
    }

    /// <summary>
    /// Deletes the reference file.
    /// </summary>
    /// <param name="name">The name of the entry source. For external source, it has to be path to file.</param>
    public static void DeleteSourceFile(string name)
    {
      if (!string.IsNullOrEmpty(name))
      {
        // A rooted name is treated as a full file path; the file is deleted even if no cached
        // dictionary matches it.
        if (Path.IsPathRooted(name))
        {
          //Could be the full path of the file
          DictionaryInfo source = _availableDictionariesCache.FirstOrDefault(
              b => b.SourcePath.Equals(name, StringComparison.CurrentCultureIgnoreCase)
              );

          DictionaryManager.DeleteSourceFile(null, name);
          if (source != null)
          {
            _availableDictionariesCache.Remove(source);
          }
          // Notified whether or not a cached entry matched, so source may be null here.
          NotifyNumberOfAvailableResourcesChanged(ResourceChangeType.Deleted, source);
        }
        else
        {
          // A bare name is matched against cached file names case-insensitively, e.g. "abc.dict"
          // matches "C:\x\Dict\ABC.dict".
          DictionaryInfo source = _availableDictionariesCache.FirstOrDefault(
            b => Path.GetFileName(name).
              Equals(Path.GetFileName(b.SourcePath), StringComparison.CurrentCultureIgnoreCase));

          if (source != null)
          {
            DictionaryManager.DeleteSourceFile(null, source.SourcePath);
            _availableDictionariesCache.Remove(source);

            NotifyNumberOfAvailableResourcesChanged(ResourceChangeType.Deleted, source);
          }
          else
          {
            // With no cached match the name is passed on for a search of the dictionary folder,
            // where ".dict" is appended to it.
            var searchPaths = new Collection<string>();
            searchPaths.Add(Path.Combine(CommonFunctions.GetApplicationRootFolder(), GLOBALDICTIONARYSFOLDER));

            //Could be only the file name
            DictionaryManager.DeleteSourceFile(searchPaths, name);

            // The cache is cleared regardless, so the deleted file no longer shows up on the next
            // lookup.
            NotifyNumberOfAvailableResourcesChanged(ResourceChangeType.Deleted, null);
          }
        }
      }
    }

    /// <summary>
    /// Deletes the dictionary entry.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <exception cref="System.ArgumentException">
    /// The sourcePath parameter cannot be null or an empty string. 
    /// or
    /// The entry parameter cannot be null or an empty string.
    /// </exception>
    /// <exception cref="Bible.Data.Common.SourceReadingException"></exception>
    public void DeleteDictionaryEntry(string entry)
    {
      DictionaryManager.DeleteDictionaryEntry(this.SourcePath, entry);
    }

    /// <summary>
    /// Adds the dictionary entry.
    /// </summary>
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
    public void AddDictionaryEntry(string entry, string description)
    {
      DictionaryManager.AddDictionaryEntry(
        this.SourcePath,
        entry,
        description);
    }

    /// <summary>
    /// Adds the dictionary entries.
    /// </summary>
    /// <param name="dictionaryItems">The dictionary items.</param>
    /// <exception cref="System.ArgumentException">
    /// The sourcePath parameter cannot be null or an empty string. 
    /// or
    /// The description parameter cannot be null or an empty string.
    /// </exception>
    /// <exception cref="Bible.Data.Common.SourceReadingException"></exception>
    public void AddDictionaryEntries(Collection<DictionaryItem> dictionaryItems)
    {
      DictionaryManager.AddDictionaryEntries(
        this.SourcePath,
        dictionaryItems);
    }

    /// <summary>
    /// Updates the dictionary entry.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="description">The description.</param>
    /// <exception cref="System.ArgumentNullException">entryName</exception>
    /// <exception cref="System.ArgumentNullException">The description parameter cannot be null or an empty string.</exception>
    public void UpdateDictionaryEntry(string entry, string description)
    {
      DictionaryManager.UpdateDictionaryEntry(
        this.SourcePath,
        entry,
        description);
    }

    /// <summary>
    /// Finds the available dictionaries.
    /// </summary>
    public static Collection<DictionaryInfo> FindAvailableDictionaries()
    {
      // An empty cache counts as unloaded, so with no dictionaries installed every call rescans
      // the disk.
      if (_availableDictionariesCache == null || _availableDictionariesCache.Count == 0)
      {
        var searchPaths = new Collection<string>();
        searchPaths.Add(
          Path.Combine(CommonFunctions.GetApplicationRootFolder(), GLOBALDICTIONARYSFOLDER));

        _availableDictionariesCache =
          DictionaryManager.FindAvailableDictionaries(searchPaths);
      }

      return _availableDictionariesCache;
    }

    internal static void NotifyNumberOfAvailableResourcesChanged(ResourceChangeType changeType,
      IStudyResource affectedResource)
    {
      // Clearing rather than nulling keeps the same collection instance that earlier callers may
      // hold, but leaves it empty until they call FindAvailableDictionaries again.
      if (_availableDictionariesCache != null)
      {
        _availableDictionariesCache.Clear();
      }

      // Raised after the cache is cleared so handlers that query dictionaries see a fresh scan.
      if (AvailableResourcesChanged != null)
      {
        AvailableResourcesChanged(
          new ResourcesChangedEventArgs(changeType, affectedResource));
      }
    }
  }
}
