#region

using System.Collections.ObjectModel;

#endregion

namespace Bible.Common.Actions
{
    /// <summary>
    /// One found place.
    /// </summary>
    public class SearchResultItem
    {
        public object SourceDocument { get; set; }

        public string Language { get; set; }

        public DocumentType ItemType { get; set; }

        /// <summary>
        /// Where the item was found; comparable, so that results sort by place.
        /// </summary>
        public object ResultLocation { get; set; }

        public string LocationDescription { get; set; }

        public string ShortTextInfo { get; set; }

        public string GroupName { get; set; }
    }

    /// <summary>
    /// The outcome of one search.
    /// </summary>
    public class SearchResult
    {
        public SearchResult()
        {
            SearchResults = new Collection<SearchResultItem>();
        }

        public Collection<SearchResultItem> SearchResults { get; private set; }

        public string RegExSelectFoundWords { get; set; }

        public bool IsSearchCaseSensitive { get; set; }

        public bool IsResultSuccess { get; set; }
    }

    public delegate void SearchResultsEventHandler(object sender, SearchResultsEventArgs e);

    public class SearchResultsEventArgs
    {
        public SearchResultsEventArgs(SearchResult searchResults, int pageToDisplayOn, string phrase, object source)
        {
            SearchResults = searchResults;
            PageToDisplayOn = pageToDisplayOn;
            Phrase = phrase;
            Source = source;
        }

        public SearchResult SearchResults { get; private set; }

        /// <summary>
        /// Zero-based index of the result panel to show the results on.
        /// </summary>
        public int PageToDisplayOn { get; private set; }

        public string Phrase { get; private set; }

        public object Source { get; private set; }
    }

    /// <summary>
    /// Hands search results to every receiver at once.
    /// </summary>
    public static class MessengerSearchResults
    {
        public static event SearchResultsEventHandler Results;

        public static void SendSearchResults(object sender, SearchResult result, int pageToDisplayOn, string phrase, object searchSource)
        {
            SearchResultsEventHandler handler = Results;
            if (handler != null)
            {
                handler(sender, new SearchResultsEventArgs(result, pageToDisplayOn, phrase, searchSource));
            }
        }
    }
}
