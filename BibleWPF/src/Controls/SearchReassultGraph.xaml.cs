/*
 * Chart window that draws one series per result set, titled with its phrase, showing how many
 * results fall under each group name. The series are built when the window loads and rebuilt when
 * a graph-type option is checked, as columns or lines. The caller sets SearchResultSeries before
 * showing the window.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;

namespace BibleWPF.Controls {
	/// <summary>
	/// Interaction logic for SearchReassultGraph.xaml
	/// </summary>
	public partial class SearchReassultGraph : Window {
		public SearchReassultGraph() {
			InitializeComponent();

			Title = Properties.Resources.SearchGraphWindowTitle;

			this.Loaded += SearchReassultGraph_Loaded;
		}

		private void SearchReassultGraph_Loaded(object sender, RoutedEventArgs e) {
			CreateChart();
		}

        private void CreateChart()
        {
            if (SearchResultSeries != null)
            {
                // Clearing first makes a rebuild replace the series instead of adding a second
                // copy of each.
                _searchStats.Series.Clear();

                foreach (SearchResultSeriesItem item in SearchResultSeries)
                {
                    // Results are grouped by GroupName, so each group becomes one point on the
                    // independent axis, with its number of results as the value.
                    var seriesSource = item.SearchResults
                        .GroupBy(g => g.GroupName)
                        .Select(g => new { g.Key, Count = g.Count() });

                    // A column series when that option is checked, otherwise a line series when
                    // the line option is checked.
                    DataPointSingleSeriesWithAxes series = null;
                    if (_rbColumnGraph.IsChecked == true)
                    {
                        series = new ColumnSeries();
                    }
                    else if (_rbLineGraph.IsChecked == true)
                    {
                        series = new LineSeries();
                    }

                    series.Title = item.Phrase;
                    series.AnimationSequence = AnimationSequence.FirstToLast;
                    series.IsSelectionEnabled = true;
                    series.IsManipulationEnabled = true;
                    series.ItemsSource = seriesSource;
                    series.IndependentValuePath = "Key";
                    series.DependentValuePath = "Count";
                    _searchStats.Series.Add(series);
                }
            }
        }

        public Collection<SearchResultSeriesItem> SearchResultSeries { get; set; }

        private void GraphSelection_Checked(object sender, RoutedEventArgs e) {
            CreateChart();
        }
    }

    /// <summary>
    /// Pairs a searched phrase with its results; the phrase becomes the series title in the chart.
    /// </summary>
    public class SearchResultSeriesItem {
        public string Phrase { get; set; }
        public Collection<Bible.Common.Actions.SearchResultItem> SearchResults { get; set; }

        public SearchResultSeriesItem(string phrase, Collection<Bible.Common.Actions.SearchResultItem> searchResults) {
            Phrase = phrase;
            SearchResults = searchResults;
        }
    }
}
