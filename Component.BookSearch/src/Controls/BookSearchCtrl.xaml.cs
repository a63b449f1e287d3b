using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Bible.Common.Actions;
using Bible.Module.Common.Controls;
using Component.BookSearch.Properties;
using Source.BookData;

namespace Component.BookSearch.Controls
{
    /// <summary>
    /// Interaction logic for BookSearchCtrl.xaml
    /// </summary>
    public partial class BookSearchCtrl : BaseSearchControl
    {
        private const int MaxHistoryItems = 10;

        private ObservableCollection<string> _historySearchPhrases;
        /// <summary>
        /// The phrase and books of the running search, sent with its results.
        /// </summary>
        private string _searchedPhrase;
        private Collection<BookInfo> _searchedBooks;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public BookSearchCtrl()
        {
            InitializeComponent();

            this.TabText = Properties.Resources.BookSearchControlTabName;
            this.Position = 0; // begin from beginning
            this._historySearchPhrases = new ObservableCollection<string>();
            this._cbSearchParam.ItemsSource = this._historySearchPhrases;

            Collection<ExBookInfo> availableBooks = new Collection<ExBookInfo>();
            Collection<BookInfo> dbBooks = BookInfo.FindAvailableBooks();
            foreach (BookInfo bookInfo in dbBooks)
            {
                availableBooks.Add(new ExBookInfo(bookInfo));
            }
            this.cmbBooks.ItemsSource = availableBooks;
        }

        /// <summary>
        /// Function is called if Search button is clicked.
        /// </summary>
        public override void SearchClicked()
        {
            // One button toggles: starting a search when idle, requesting cancellation while a
            // search is running.
            if (!BackgroundSearchWorker.IsBusy)
            {
                this.UpdateSearchHistory();

                BookSearchParameters arg = null;
                // An empty phrase leaves the argument null and the worker still runs with it.
                if (!string.IsNullOrEmpty(this._cbSearchParam.Text))
                {
                    arg = new BookSearchParameters();
                    // The XAML sets IsChecked to False, so the nullable value is set here unless
                    // the box is made three-state.
                    arg.CaseSensitiveSearch = this._chkCaseSensitive.IsChecked.Value;
                    // All books start selected, so with no changes every available book is
                    // searched.
                    arg.BooksToSearch = GetSelectedBooks();
                    arg.FindWhat = this._cbSearchParam.Text;
                }

                _searchedPhrase = this._cbSearchParam.Text;
                _searchedBooks = GetSelectedBooks();
                BackgroundSearchWorker.RunWorkerAsync(arg);
            }
            else
            {
                BackgroundSearchWorker.CancelAsync();
            }

            base.SearchClicked();
        }

        /// <summary>
        /// Function to get selected books
        /// </summary>
        private Collection<BookInfo> GetSelectedBooks()
        {
            Collection<BookInfo> selectedBooks = new Collection<BookInfo>();
            Collection<ExBookInfo> availableBooks = this.cmbBooks.ItemsSource as Collection<ExBookInfo>;

            foreach (ExBookInfo item in availableBooks)
            {
                if (item.IsSelected)
                {
                    selectedBooks.Add(item.BookInfo);
                }
            }

            return selectedBooks;
        }

        /// <summary>
        /// Function is called if Cancel button is clicked or keyboard user interaction is done.
        /// </summary>
        public override void CancelClicked()
        {
            BackgroundSearchWorker.CancelAsync();

            base.CancelClicked();
        }

        protected override void DoWork(object sender, DoWorkEventArgs e)
        {
            BookSearchParameters arg = e.Argument as BookSearchParameters;
            SearchResult result = new SearchResult();

            try
            {
                Collection<ChapterText> searchResults = BookInfo.Search(arg);
                // Stopped while searching: nothing is shown or sent.
                if (BackgroundSearchWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                foreach (ChapterText item in searchResults)
                {
                    SearchResultItem resultItem = new SearchResultItem()
                    {
                        SourceDocument = item.ParentChapter.ParentBook,
                        Language = item.ParentChapter.ParentBook.Language,
                        ItemType = DocumentType.Book,
                        ResultLocation = item.ResourceLocation,
                        LocationDescription = item.ParentChapter.Title,
                        ShortTextInfo = item.Text,
                        GroupName = item.ParentChapter.ParentBook.Title
                    };
                    result.SearchResults.Add(resultItem);
                }

                // The highlight pattern is built from the raw phrase; it is reached only after
                // Search returns, and a null argument makes this line throw into the catch.
                result.RegExSelectFoundWords = PrepareSelectRegEx(arg.FindWhat);
                result.IsSearchCaseSensitive = arg.CaseSensitiveSearch;
                result.IsResultSuccess = true;
            }
            catch
            {
                // Any failure is swallowed and reported only through this flag; a result object is
                // still returned.
                result.IsResultSuccess = false;
            }

            e.Result = result;

            base.DoWork(sender, e);
        }

        /// <summary>
        /// Event handler that is fired when progress is changed
        /// </summary>
        protected override void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            base.ProgressChanged(sender, e);
        }

        /// <summary>
        /// Event handler that is fired when all work is completed
        /// </summary>
        protected override void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            base.RunWorkerCompleted(sender, e);
            if (e.Cancelled)
            {
                return;
            }

            string message;
            // A search that failed (e.g. with no phrase) found nothing.
            if (e.Result != null && (e.Result as SearchResult).IsResultSuccess)
            {
                // The count and the searched phrase fill the two placeholders.
                message = string.Format(Properties.Resources.FoundResultsInfoText,
                    (e.Result as SearchResult).SearchResults.Count.ToString(), _searchedPhrase);
            }
            else
            {
                message = Properties.Resources.NoSearchResultsInfoText;
            }
            this.DisplayMessage(message);

            // The phrase and books searched are sent, whatever was changed while searching.
            MessengerSearchResults.SendSearchResults(this, e.Result as SearchResult, 
                this.GetSearchResultPanelIndex(), _searchedPhrase, _searchedBooks);
        }

        /// <summary>
        /// Function to update search history collection with last search phrase.
        /// </summary>
        private void UpdateSearchHistory()
        {
            // Empty phrases are never added to the history.
            if (!string.IsNullOrEmpty(this._cbSearchParam.Text))
            {
                // remove items that was searched before in search history, except latest item
                if ((this._historySearchPhrases.Count > 0) && !this._cbSearchParam.Text.Equals(this._historySearchPhrases[0])
                    && this._historySearchPhrases.Contains(this._cbSearchParam.Text))
                {
                    this._historySearchPhrases.Remove(this._cbSearchParam.Text);
                }

                // only MaxHistoryItems can be stored in search history
                while (this._historySearchPhrases.Count >= MaxHistoryItems)
                {
                    // remove the latest item in collection, because text is inserted in the beginning of collection
                    this._historySearchPhrases.RemoveAt(this._historySearchPhrases.Count - 1);
                }

                // Newest phrase sits at index 0; repeating the current first phrase leaves the
                // list unchanged.
                if (this._historySearchPhrases.Count == 0)
                {
                    this._historySearchPhrases.Insert(0, this._cbSearchParam.Text);
                    this._cbSearchParam.SelectedItem = this._cbSearchParam.Text;
                }
                else
                {
                    if (!this._cbSearchParam.Text.Equals(this._historySearchPhrases[0]))
                    {
                        // the latest text typed in goes to the beginning of the collection.
                        this._historySearchPhrases.Insert(0, this._cbSearchParam.Text);
                        this._cbSearchParam.SelectedItem = this._cbSearchParam.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the phrase into an alternation pattern: "lo* god" becomes "lo[\w\d]*|god". Other
        /// regex characters are escaped, so "3.16" matches only itself.
        /// </summary>
        private static string PrepareSelectRegEx(string findWhat)
        {
            findWhat = System.Text.RegularExpressions.Regex.Escape(findWhat);
            findWhat = findWhat.Replace(@"\ ", "|");
            findWhat = findWhat.Replace(@"\*", @"[\w\d]*");
            findWhat = findWhat.Replace("%", @"[\w\d]*");
            // "?" and "_" each match at most one letter and one digit.
            findWhat = findWhat.Replace(@"\?", @"\w?\d?");
            findWhat = findWhat.Replace("_", @"\w?\d?");
            return findWhat;
        }
    }

    /// <summary> 
    /// Class that helps to select items in search control. 
    /// </summary> 
    public class ExBookInfo
    {
        /// <summary> 
        /// Determines whether book is selected. 
        /// </summary> 
        public bool IsSelected { get; set; }

        /// <summary> 
        /// Book information 
        /// </summary> 
        public BookInfo BookInfo { get; set; }

        /// <summary> 
        /// Constructor 
        /// </summary> 
        public ExBookInfo()
        {
            // New entries default to selected so a search covers every book until the user unticks
            // some.
            IsSelected = true;
        }

        /// <summary> 
        /// Overloaded constructor. 
        /// </summary> 
        /// <param name="bookInfo">Book info entity</param> 
        public ExBookInfo(BookInfo bookInfo)
            : this()
        {
            this.BookInfo = bookInfo;
        }
    }
}
