using System.Linq;

namespace Source.DictionaryData
{
  /// <summary>
  /// This class represents a dictionary document
  /// </summary>
  public class DictionaryDocument
  {
    /// <summary>
    /// Gets the entry name.
    /// </summary>
    /// <value>
    /// The entry name.
    /// </value>
    public string EntryName { get; set; }

    /// <summary>
    /// Holds disctionary info object to know the dictionary name of active document
    /// </summary>
    private DictionaryInfo _disctionary;

    /// <summary>
    /// Gets or sets the name of the disctionary.
    /// </summary>
    /// <value>
    /// The name of the disctionary.
    /// </value>
    public string _dictionaryShortName;

    /// <summary>
    /// Gets or sets the name of the disctionary.
    /// </summary>
    /// <value>
    /// The name of the disctionary.
    /// </value>
    public string DictionaryName
    {
      // When no code was set explicitly, the code of the attached dictionary info is copied in on
      // first read and kept from then on.
      get
      {
        if (string.IsNullOrEmpty(_dictionaryShortName) && _disctionary != null)
        {
          _dictionaryShortName = _disctionary.Code;

        }
        return _dictionaryShortName;
      }
      set
      {
        _dictionaryShortName = value;
      }
    }

    /// <summary>
    /// Inits the DictionaryDocument.
    /// </summary>
    /// <param name="entryName">Name of the entry.</param>
    public DictionaryDocument(string entryName)
    {
      this.EntryName = entryName;
    }

    /// <summary>
    /// Inits the DictionaryDocument.
    /// </summary>
    /// <param name="entryName">Name of the entry.</param>
    /// <param name="disctionaryName">Name of the disctionary.</param>
    public DictionaryDocument(string entryName, string disctionaryName)
    {
      this.EntryName = entryName;
      // Only the short name is stored here; the dictionary info object is resolved lazily in
      // ToString.
      this.DictionaryName = disctionaryName;
    }

    /// <summary>
    /// Inits the DictionaryDocument.
    /// </summary>
    /// <param name="entryName">Name of the entry.</param>
    /// <param name="disctionary">The disctionary.</param>
    public DictionaryDocument(string entryName, DictionaryInfo disctionary)
    {
      this.EntryName = entryName;
      _disctionary = disctionary;
      // Throws NullReferenceException when disctionary is null, since Code is read before any
      // check.
      this.DictionaryName = disctionary.Code;
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      //If it is loaded from a stored state, then, locate and get the disctionary info object from shortname
      if (!string.IsNullOrEmpty(this.DictionaryName) && _disctionary == null)
      {
        // A document restored from stored state carries only the short name, so the dictionary
        // info is looked up by code among the installed dictionaries; the first match wins and
        // none leaves the plain entry name.
        _disctionary = DictionaryInfo.FindAvailableDictionaries().Where(d => d.Code.Equals(this.DictionaryName)).FirstOrDefault();
      }

      // With a dictionary found the text becomes "Title Entry", so "Strong" and "G26" give "Strong
      // G26".
      if (_disctionary != null)
      {
        //return formatted entry:  Dictionary-Name EntryNumber
        return string.Format("{0} {1}", _disctionary.Title, this.EntryName);
      }
      else
        return this.EntryName;
    }
  }
}
