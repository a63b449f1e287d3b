namespace Source.DictionaryData
{
  /// <summary>
  /// One entry and its description for bulk insertion; both must be non-null, since their lengths
  /// size the SQL parameters.
  /// </summary>
  public class DictionaryItem
  {
    /// <summary>
    /// Gets or sets the entry.
    /// </summary>
    /// <value>
    /// The entry.
    /// </value>
    public string Entry { get; set; }
    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public string Description { get; set; }
  }
}
