/*
 * Provides the Bible search panel: the user picks a translation, an optional book range and a
 * phrase, and BackgroundSearchWorker runs BibleInfo.Search with those parameters. SearchClicked
 * builds the parameters and starts the worker, or cancels it if it is already running. DoWork
 * turns the found verses into a SearchResult, and RunWorkerCompleted shows a count message and
 * passes the result on through MessengerSearchResults. The translation list is rebuilt whenever
 * the SelectedBibles setting is written, and each translation change reloads the From and To book
 * lists.
 */
namespace Component.BibleSearch.Controls
{
    using Bible.Common.Actions;
    using Bible.Common.Data;
    using Bible.Module.Common.Controls;
    using Component.BibleSearch.Properties;
    using Source.BibleData;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    public partial class BibleSearchCtrl: BaseSearchControl
    {
        /// <summary>
        /// Upper bound on the phrase history; UpdateSearchHistory trims before it inserts, so the
        /// list never grows past this.
        /// </summary>
        const int MaxHistoryItems = 10;

        /// <summary>
        /// Translations bound to the translation combo; combo indices equal indices here, which
        /// UpdateBooks relies on.
        /// </summary>
        Collection<BibleInfo> _selectedBibles;
        /// <summary>
        /// Most recent phrase first; bound as the phrase combo's items.
        /// </summary>
        ObservableCollection<string> _historySearchPhrases;
        /// <summary>
        /// The phrase and translation of the running search, sent with its results.
        /// </summary>
        string _searchedPhrase;
        BibleInfo _searchedBible;

        #region Constructor

        public BibleSearchCtrl()
        {
            this.InitializeComponent();

            TabText = Properties.Resources.BibleSearchControlTabName;
            Position = 0;

            UpdateBibles();

            _historySearchPhrases = new ObservableCollection<string>();
            _cbSearchParam.ItemsSource = _historySearchPhrases;

            SettingsBucket.DataBucket.SettingsBucketChanged += DataBucket_SettingsBucketChanged;
        }

        #endregion Constructor

        #region Event handlers

        void DataBucket_SettingsBucketChanged(object sender, SettingsBucketChangedEvantArgs e)
        {
            // Only writes trigger a refresh.
            if (e.ActionType == SettingsBucketActionType.Add ||
                    e.ActionType == SettingsBucketActionType.Set || 
                    e.ActionType == SettingsBucketActionType.AddRange ||
                    e.ActionType == SettingsBucketActionType.SetAll)
            {
                // Only the SelectedBibles key matters here; writes to other keys are ignored.
                switch (e.Key)
                {
                    case "SelectedBibles":
                        UpdateBibles();
                        break;
                }
            }
        }
     
        void _cmbTranslation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while UpdateBibles resets ItemsSource to null; the book lists
            // are then left as they are.
            if (_cmbTranslation.SelectedItem != null)
            {
                UpdateBooks(_cmbTranslation.SelectedIndex, _selectedBibles);
            }
        }

        #endregion Event handlers

        #region Methods

        public override void SearchClicked()
        {
            // A click while the worker runs only requests cancellation and starts nothing, but
            // base.SearchClicked still runs.
            if (!BackgroundSearchWorker.IsBusy)
            {
                UpdateSearchHistory();

                // Stays null for an empty phrase, and the worker is still started with null as its
                // argument.
                BibleSearchParameters searchParameters = null;

                //
                // Fill the parameters
                //
                if (!String.IsNullOrEmpty(_cbSearchParam.Text))
                {
                    searchParameters = new BibleSearchParameters();
                    searchParameters.CaseSensitiveSearch = _chkCaseSensitive.IsChecked.Value;
                    searchParameters.TheBible = (BibleInfo)_cmbTranslation.SelectedItem;
                    searchParameters.FindWhat = _cbSearchParam.Text;

                    // "From".
                    if (_cbSearchFrom.SelectedIndex > 0)
                    {
                        // Index 0 is the first book, which already means "from the start", so From
                        // is set only for later books, at the chosen book's number.
                        searchParameters.From = new VerseNumber(((BibleBook)_cbSearchFrom.SelectedItem).Code.Book, 1, 1);
                    }

                    // "To".
                    if (_cbSearchTo.SelectedIndex < _cbSearchTo.Items.Count - 1)
                    {
                        // The last book already means "to the end", so To is set only for earlier
                        // books, at the chosen book with chapter and verse 1.
                        searchParameters.To = new VerseNumber(((BibleBook)_cbSearchTo.SelectedItem).Code.Book, 1, 1);
                    }
                }

                // Invoke the worker.
                _searchedPhrase = _cbSearchParam.Text;
                // Captured before the worker starts because the controls may change while it runs;
                // RunWorkerCompleted reads these fields instead of the controls.
                _searchedBible = (BibleInfo)_cmbTranslation.SelectedItem;
                BackgroundSearchWorker.RunWorkerAsync(searchParameters);
            }
            else
            {
                BackgroundSearchWorker.CancelAsync();
            }

            base.SearchClicked();
        }

        public override void CancelClicked()
        {
            // CancelAsync only sets CancellationPending; DoWork checks it after BibleInfo.Search
            // returns, so a running search still finishes before the cancel takes effect.
            BackgroundSearchWorker.CancelAsync();

            base.CancelClicked();
        }

        protected override void DoWork(object sender, DoWorkEventArgs e)
        {
            BibleSearchParameters parameters = e.Argument as BibleSearchParameters;
            
            // Prepare the result.
            SearchResult result = new SearchResult();

            // Any exception, from the search or from building the items, is caught and reported as
            // IsResultSuccess false, so RunWorkerCompleted shows the no-results message.
            try
            {
                Collection<VerseText> searchResults = BibleInfo.Search(parameters);

                // Stop pressed while searching: nothing is reported.
                if (BackgroundSearchWorker.CancellationPending)
                {
                    e.Cancel = true;
                    // Returns before e.Result is set and before base.DoWork, so the common work is
                    // skipped for a cancelled search.
                    return;
                }

                // Prepare the results.
                foreach (VerseText verse in searchResults)
                {
                    // Results are grouped under the book's full name as looked up in the searched
                    // translation, not in the verse's own Bible.
                    result.SearchResults.Add(
                        new SearchResultItem()
                        {
                            SourceDocument = verse.Bible,
                            Language = verse.Bible.Language,
                            ItemType = DocumentType.Bible,
                            ResultLocation = verse.Location,
                            LocationDescription = verse.Location.ToString(true),
                            ShortTextInfo = verse.Text,
                            GroupName = parameters.TheBible.GetBibleBook(verse.Location).FullName
                        });
                }

                // Highlight pattern built from the raw phrase; case handling travels separately in
                // IsSearchCaseSensitive.
                result.RegExSelectFoundWords = PrepareSelectRegEx(parameters.FindWhat);
                result.IsSearchCaseSensitive = parameters.CaseSensitiveSearch;
                result.IsResultSuccess = true;
            }
            catch
            {
                result.IsResultSuccess = false;
            }

            // Set the result.
            e.Result = result;

            // Do the common work.
            base.DoWork(sender, e);
        }

        /// <summary>
        /// Turns the phrase into a regex for its words: after escaping, each space becomes
        /// alternation and each wildcard a word-character class. For example, "love one*" escapes
        /// to "love\ one\*", the space gives "love|one\*", and the star gives "love|one[\w\d]*",
        /// which matches "love" or "one" followed by any run of letters or digits.
        /// </summary>
        private static string PrepareSelectRegEx(string findWhat)
        {
            // Other regex characters are escaped, so "3.16" matches only itself.
            findWhat = System.Text.RegularExpressions.Regex.Escape(findWhat);
            findWhat = findWhat.Replace("\\ ", "|");
            findWhat = findWhat.Replace("\\*", "[\\w\\d]*");
            // Regex.Escape leaves '%' and '_' untouched, so they are replaced as plain characters,
            // unlike '*' and '?', which arrive escaped.
            findWhat = findWhat.Replace("%", "[\\w\\d]*");
            // '?' and '_' both stand for at most one character.
            findWhat = findWhat.Replace("\\?", "\\w?\\d?");
            findWhat = findWhat.Replace("_", "\\w?\\d?");

            return findWhat;
        }

        protected override void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            base.ProgressChanged(sender, e);
        }

        protected override void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            base.RunWorkerCompleted(sender, e);
            // Reading e.Result on a cancelled run throws, so this check has to come before any
            // access to it; a cancelled search shows no message and sends nothing.
            if (e.Cancelled)
            {
                return;
            }

            // Check the result.
            string message;

            if (e.Result != null && ((SearchResult)e.Result).IsResultSuccess)
            {
                // Uses the phrase that was searched, whatever was edited while the search ran.
                message = String.Format(Properties.Resources.FoundResultsInfoText, ((SearchResult)e.Result).SearchResults.Count.ToString(), _searchedPhrase);
            }
            else
            {
                message = Properties.Resources.NoSearchResultsInfoText;
            }

            DisplayMessage(message);

            // Sent on both branches, so a failed search still passes its result, with the saved
            // phrase and translation, to the panel index from GetSearchResultPanelIndex.
            MessengerSearchResults.SendSearchResults(this, (SearchResult)e.Result, GetSearchResultPanelIndex(), _searchedPhrase, _searchedBible);
        }

        /// <summary>
        /// Moves the current phrase to the front of the history: [b, a, c] searched for "a" becomes
        /// [a, b, c]. Comparison is ordinal and case-sensitive, so "Love" and "love" are kept as
        /// separate entries.
        /// </summary>
        void UpdateSearchHistory()
        {
            // Add the search criterium at the begining of the list.
            if (!String.IsNullOrEmpty(_cbSearchParam.Text))
            {
                // Remove the value in the body of the list.
                if (_historySearchPhrases.Count > 0)
                {
                    if (!_cbSearchParam.Text.Equals(_historySearchPhrases[0]) && _historySearchPhrases.Contains(_cbSearchParam.Text))
                    {
                        _historySearchPhrases.Remove(_cbSearchParam.Text);
                    }
                }

                // Do not leave more than MaxHistoryItems in the history.
                while (_historySearchPhrases.Count >= MaxHistoryItems)
                {
                    // With 10 entries and a new phrase, the oldest is dropped to leave 9, and the
                    // insert below makes 10 again.
                    _historySearchPhrases.RemoveAt(_historySearchPhrases.Count - 1);
                }

                // Add the search phrase at the begining of the list.
                if (_historySearchPhrases.Count == 0 || (_historySearchPhrases.Count > 0 && !_cbSearchParam.Text.Equals(_historySearchPhrases[0])))
                {
                    _historySearchPhrases.Insert(0, _cbSearchParam.Text);
                    // Keeps the combo showing the phrase as its selected history entry.
                    _cbSearchParam.SelectedItem = _cbSearchParam.Text;
                }
            }
        }

        void UpdateBibles()
        {
            // Queued at background priority on the control's dispatcher, so the rebuild runs on
            // the thread that owns the combos, whichever thread raised the settings change.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Get the selected item.
                object selectedItem = _cmbTranslation.SelectedItem;

                // Obtain the selected Bibles
                _selectedBibles = BibleInfo.GetSelectedBibles();

                // Clear the list of Bibles.
                _cmbTranslation.ItemsSource = null;
                // Setting null first makes the combo rebind even when the same collection instance
                // is returned.
                _cmbTranslation.ItemsSource = _selectedBibles;

                // With no selected translations, nothing is selected and the From and To lists
                // keep their previous books.
                if (_selectedBibles.Count > 0)
                {
                    // Select the first element.
                    _cmbTranslation.SelectedIndex = 0;
                    // Selecting index 0 also raises SelectionChanged; the direct call loads the
                    // books for index 0 in any case.
                    UpdateBooks(0, _selectedBibles);
                }

                // Try to restore the selected item.
                if (selectedItem != null)
                {
                    // If restoring the earlier translation changes the selection, SelectionChanged
                    // reloads the books for it.
                    _cmbTranslation.SelectedItem = selectedItem;
                }
            }));
        }

        /// <summary>
        /// Refills From and To with the chosen translation's books and keeps the previous
        /// selections by position, not by book. From defaults to the first book and To to the last;
        /// an index past the end of the new list falls to the last book, so From at 40 in a list of
        /// 27 becomes 26.
        /// </summary>
        void UpdateBooks(int bibleIndex, Collection<BibleInfo> selectedBibles)
        {
            // Remember the selected items.
            int fromSelectedIndex = 0;
            // -1 means there was no To selection, which later selects the last book.
            int toSelectedIndex = -1;

            if (_cbSearchFrom.SelectedItem != null)
            {
                fromSelectedIndex = _cbSearchFrom.SelectedIndex;
            }

            if (_cbSearchTo.SelectedItem != null)
            {
                toSelectedIndex = _cbSearchTo.SelectedIndex;
            }

            // Clearing drops the selections, so the indices had to be saved first.
            _cbSearchFrom.Items.Clear();
            _cbSearchTo.Items.Clear();

            // Expects bibleIndex to be a valid index into selectedBibles.
            int booksCount = selectedBibles[bibleIndex].BibleBooks.Count;

            for (int i = 0; i < booksCount; i++)
            {
                _cbSearchFrom.Items.Add(selectedBibles[bibleIndex].BibleBooks[i]);
                _cbSearchTo.Items.Add(selectedBibles[bibleIndex].BibleBooks[i]);
            }

            // Restore the remembered items.
            if (_cbSearchFrom.Items.Count > fromSelectedIndex)
                _cbSearchFrom.SelectedIndex = fromSelectedIndex;
            else
                _cbSearchFrom.SelectedIndex = _cbSearchFrom.Items.Count - 1;

            if (_cbSearchTo.Items.Count > toSelectedIndex && toSelectedIndex != -1)
                _cbSearchTo.SelectedIndex = toSelectedIndex;
            else
                _cbSearchTo.SelectedIndex = _cbSearchTo.Items.Count - 1;
        }

        #endregion Methods
    }
}
