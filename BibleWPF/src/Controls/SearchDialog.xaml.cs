/*
 * Search window with one tab per search control; it starts or cancels the search on the selected
 * tab. Results arriving as messages are kept as series for a graph window, and are gathered across
 * searches while the compare box is ticked. The result-panel choices follow the
 * SearchResultPanelCount setting. Closing only hides the window, so the same instance can be shown
 * again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Bible.Common.Actions;
using Bible.Common.Data;
using System.Windows.Input;
using System.ComponentModel;

namespace BibleWPF.Controls
{
    /// <summary>
    /// Interaction logic for SearchDialog.xaml
    /// </summary>
    public partial class SearchDialog : Window
    {
        /// <summary>
        /// True from a search click until a search control reports it has finished; meanwhile the
        /// button shows the cancel text.
        /// </summary>
        private bool _inSearch = false;
        /// <summary>
        /// The search button's caption, saved when a search starts and put back when it finishes.
        /// </summary>
        private string _searchButtonText;
        private string _cancelText = Properties.Resources.SearchDialogStopButtonText;
        public string CancelText
        {
            get { return _cancelText; }
            set { _cancelText = value; }
        }
        public Collection<SearchResultSeriesItem> _searchResultSeries;
        /// <summary>
        /// Setting a non-empty collection turns on the graph button and compare box; setting null
        /// or an empty one leaves them as they are.
        /// </summary>
        private Collection<SearchResultSeriesItem> SearchResultSeries
        {
            get { return _searchResultSeries; }
            set
            {
                _searchResultSeries = value;

                if (_searchResultSeries != null && _searchResultSeries.Count > 0)
                {
                    _searchResultGraph.IsEnabled = true;

                    _chkCompareResults.IsEnabled = true;
                }
            }
        }

        public SearchDialog()
        {
            InitializeComponent();
            this._searchResultSeries = new Collection<SearchResultSeriesItem>();

            Title = Properties.Resources.SearchDialogTitle;
			_tcSearch.Items.Clear();

			this.Closing += new CancelEventHandler(SearchDialog_Closing);
			this.Closed += new EventHandler(SearchDialog_Closed);

            // Fills the panel list before settings changes are watched, from the stored count or
            // else with one panel.
            UpdateResultPanelCount();
            SettingsBucket.DataBucket.SettingsBucketChanged += new SettingsBucketChangedHandler(SettingsBucketBucket_SettingsBucketChanged);
            MessengerSearchResults.Results += new SearchResultsEventHandler(MessengerSearchResults_Results);
        }

        /// <summary>
        /// Null controls are ignored. Each added control reports its finish to this window and asks
        /// it for the chosen result panel.
        /// </summary>
        internal void AddSearchPage(Bible.Module.Common.Controls.BaseSearchControl searchControl)
        {
            if (searchControl != null)
            {
                TabItem item = new TabItem();
				item.Header = searchControl.TabText;
				item.Content = searchControl;
                searchControl.SearchFinished += new Bible.Module.Common.Controls.BaseSearchControl.SearchFinishedHandler(searchControl_SearchFinished);
                searchControl.GetSearchResultPanelNumber += new Bible.Module.Common.Controls.BaseSearchControl.GetSearchResultPanelHandler(searchControl_GetSearchResultPanelNumber);
                _tcSearch.Items.Add(item);
            }
        }

        private void UpdateResultPanelCount()
        {
			// The stored value is cast straight to int, so it must be held as a boxed int.
			if (SettingsBucket.DataBucket.ContainsKey("SearchResultPanelCount")) {
                int count = (int)SettingsBucket.DataBucket["SearchResultPanelCount"];

                AddRemoveResultPanelCount(count);
            }
            else {
                AddRemoveResultPanelCount(1);
            }
        }

        /// <summary>
        /// Grows or shrinks the combo box to exactly count entries, numbered from 1, then keeps the
        /// selection in range. With four panels and the fourth selected, a count of 2 removes
        /// entries 4 and 3 and selects index 1; with nothing selected, index 0 is chosen.
        /// </summary>
        private void AddRemoveResultPanelCount(int count)
        {
            int Selected = _cmbResultPanel.SelectedIndex;

            if (count > _cmbResultPanel.Items.Count) {
                for (int i = _cmbResultPanel.Items.Count; i < count; i++) {
                    _cmbResultPanel.Items.Add(string.Format(Properties.Resources.PanelNumberText, i + 1));
                }
            } else if (count < _cmbResultPanel.Items.Count) {
                for (int i = _cmbResultPanel.Items.Count; i > count; i--) {
                    _cmbResultPanel.Items.RemoveAt(i - 1);
                }
            }

            if (Selected > (count - 1)) {
                Selected = count - 1;
            }
            else {
                if (Selected < 0) Selected = 0;
            }
            _cmbResultPanel.SelectedIndex = Selected;
        }

        /// <summary>
        /// Unless comparing, each message replaces the earlier series and turns the graph controls
        /// off. A result with matches is then added and turns them back on, so a search with no
        /// matches leaves them off.
        /// </summary>
        private void MessengerSearchResults_Results(object sender, SearchResultsEventArgs e)
        {
			if (this._chkCompareResults.IsChecked != true) {
                SearchResultSeries.Clear();

                _searchResultGraph.IsEnabled = false;

                _chkCompareResults.IsEnabled = false;
            }

			if (e.SearchResults.SearchResults.Count > 0) {
				SearchResultSeries.Add(new SearchResultSeriesItem(e.Phrase, e.SearchResults.SearchResults));

                _searchResultGraph.IsEnabled = true;

                _chkCompareResults.IsEnabled = true;
            }
        }

        private void SettingsBucketBucket_SettingsBucketChanged(object sender, SettingsBucketChangedEvantArgs e)
        {
            // Only add and set actions are watched, and of their keys only the panel count
            // rebuilds the list.
            if (e.ActionType == SettingsBucketActionType.Add || e.ActionType == SettingsBucketActionType.Set || e.ActionType == SettingsBucketActionType.AddRange  || e.ActionType == SettingsBucketActionType.SetAll) {
                switch (e.Key) {
                    case "SearchResultPanelCount":
                        UpdateResultPanelCount();
                        break;
                    default:
                        break;
                }
            }
        }

		private void SearchDialog_Closed(object sender, EventArgs e) {
			SettingsBucket.DataBucket.SettingsBucketChanged -= new SettingsBucketChangedHandler(SettingsBucketBucket_SettingsBucketChanged);

			SearchResultSeries.Clear();

			_searchResultGraph.IsEnabled = false;

			_chkCompareResults.IsEnabled = false;
		}

		/// <summary>
		/// Cancelling the close and hiding instead keeps this window and its tabs alive, so they
		/// can be shown again.
		/// </summary>
		private void SearchDialog_Closing(object sender, CancelEventArgs e)
		{
			this.Visibility = Visibility.Hidden;

			e.Cancel = true;
		}

		/// <summary>
		/// Function to close the control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Hidden;
            e.Handled = true;
		}

        /// <summary>
        /// A search control is given the combo box's zero-based index, or -1 if nothing is
        /// selected.
        /// </summary>
        private int searchControl_GetSearchResultPanelNumber(object sender, EventArgs e)
        {
            return _cmbResultPanel.SelectedIndex;
        }

        private void searchControl_SearchFinished(object sender, Bible.Module.Common.Controls.SearchProgressEventArgs e)
        {
            _lblSearchResult.Content = e.Message;
            _inSearch = false;
            _btnSearch.Content = _searchButtonText;
        }

        /// <summary>
        /// The caption is saved only on the first click of a search, so clicking again while a
        /// search runs does not save the cancel text as the caption. With no tabs, the click only
        /// clears the result label.
        /// </summary>
        private void _btnSearch_Click(object sender, EventArgs e)
        {
            _lblSearchResult.Content = string.Empty;

            if (_tcSearch.Items.Count > 0)
            {
                if (!_inSearch)
                {
                    _searchButtonText = _btnSearch.Content.ToString();

                    _btnSearch.Content = CancelText;
                }

                _inSearch = true;

                ((Bible.Module.Common.Controls.BaseSearchControl)((TabItem)_tcSearch.Items[_tcSearch.SelectedIndex]).Content).SearchClicked();
            }
        }

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            if (_tcSearch.Items.Count > 0)
            {
                ((Bible.Module.Common.Controls.BaseSearchControl)((TabItem)_tcSearch.Items[_tcSearch.SelectedIndex]).Content).CancelClicked();
            }
        }

        private void _btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The graph is shown modally, owned by this dialog's window, and only when there are
        /// series; otherwise the new window is never shown.
        /// </summary>
        private void _searchResultGraph_Click(object sender, RoutedEventArgs e)
        {
            SearchReassultGraph graph = new SearchReassultGraph();
            graph.Owner = Window.GetWindow(this);

            if (SearchResultSeries != null && SearchResultSeries.Count > 0)
            {
                graph.SearchResultSeries = SearchResultSeries;
                graph.ShowDialog();
            }
        }
    }
}
