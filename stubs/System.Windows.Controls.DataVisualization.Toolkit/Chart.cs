// Stand-in for the WPF Toolkit's Chart (System.Windows.Controls.DataVisualization.Toolkit): it holds the
// series it is given and draws nothing. A chart renderer is not rebuilt here.

using System.Collections.ObjectModel;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// A chart: a control holding its series.
    /// </summary>
    public class Chart : Control
    {
        private readonly Collection<Series> _series = new Collection<Series>();

        public Collection<Series> Series
        {
            get { return _series; }
        }
    }
}
