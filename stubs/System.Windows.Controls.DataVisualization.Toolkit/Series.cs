// Stand-in for the WPF Toolkit's chart series (System.Windows.Controls.DataVisualization.Toolkit): each
// series holds its title, data source, value paths and settings and draws nothing.

using System.Collections;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// Order in which the data points of a series are animated.
    /// </summary>
    public enum AnimationSequence
    {
        FirstToLast
    }

    /// <summary>
    /// Base of all series shown in a chart.
    /// </summary>
    public abstract class Series : Control
    {
        public object Title { get; set; }
    }

    /// <summary>
    /// A series of data points read from ItemsSource: the independent value (x) and the dependent
    /// value (y) are read through the named properties of each item.
    /// </summary>
    public abstract class DataPointSingleSeriesWithAxes : Series
    {
        public IEnumerable ItemsSource { get; set; }

        public string IndependentValuePath { get; set; }

        public string DependentValuePath { get; set; }

        public AnimationSequence AnimationSequence { get; set; }

        public bool IsSelectionEnabled { get; set; }
    }

    public class ColumnSeries : DataPointSingleSeriesWithAxes
    {
    }

    public class LineSeries : DataPointSingleSeriesWithAxes
    {
    }
}
