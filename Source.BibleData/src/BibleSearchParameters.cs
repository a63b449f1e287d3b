/*
 * Bundles the inputs of one Bible text search (which Bible, the text to find, a From/To verse span
 * and whether case matters) as settable properties, filled one by one or all at once by the second
 * constructor.
 */
namespace Source.BibleData
{
  public class BibleSearchParameters
  {
    //search parameters
    public BibleInfo TheBible { get; set; }
    public string FindWhat { get; set; }
    public VerseNumber From { get; set; }
    public VerseNumber To { get; set; }
    public bool CaseSensitiveSearch { get; set; }

    public BibleSearchParameters()
    {
    }

    public BibleSearchParameters(BibleInfo theBible, string findWhat,
      VerseNumber from, VerseNumber to, bool caseSensitiveSearch) : this()
    {
      this.TheBible = theBible;
      this.FindWhat = findWhat;
      this.From = from;
      this.To = to;
      this.CaseSensitiveSearch = caseSensitiveSearch;
    }
  }
}
