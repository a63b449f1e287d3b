/*
 * A base WPF user control for searches that run on a BackgroundWorker, which the constructor
 * creates and wires up. DoWork and ProgressChanged are empty virtual hooks for subclasses to fill
 * in. RunWorkerCompleted raises SearchFinished with an empty message, and DisplayMessage raises
 * the same event with a given text. GetSearchResultPanelIndex asks the handler attached to
 * GetSearchResultPanelNumber which result panel to use.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Bible.Module.Common.Controls
{
    public class BaseSearchControl : UserControl
    {
        /// <summary>
        /// The handler returns the panel number; with several subscribers, only the last one's
        /// return value reaches the caller.
        /// </summary>
        public delegate int GetSearchResultPanelHandler(object sender, EventArgs e);

        public delegate void SearchFinishedHandler(object sender, SearchProgressEventArgs e);

        private BackgroundWorker _backgroundSearchWorker;
        private string _tabText;
        private int _position;
        private int _resultPanel = 1;

        public event SearchFinishedHandler SearchFinished;

        public event GetSearchResultPanelHandler GetSearchResultPanelNumber;

        public BaseSearchControl()
        {
            // Progress reporting and cancellation are switched on so derived classes can call
            // ReportProgress and CancelAsync on BackgroundSearchWorker; without them, those calls
            // throw InvalidOperationException.
            _backgroundSearchWorker = new BackgroundWorker();
            _backgroundSearchWorker.WorkerReportsProgress = true;
            _backgroundSearchWorker.WorkerSupportsCancellation = true;
            _backgroundSearchWorker.DoWork += new DoWorkEventHandler(DoWork);
            _backgroundSearchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            _backgroundSearchWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
        }

        public BackgroundWorker BackgroundSearchWorker
        {
            get { return _backgroundSearchWorker; }
        }

        public int ResultPanel
        {
            get { return _resultPanel; }
            set { _resultPanel = value; }
        }

        public string TabText
        {
            get { return _tabText; }
            set { _tabText = value; }
        }

        public int Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public virtual void Close()
        {
        }

        public virtual void SearchClicked()
        {
        }

        public virtual void CancelClicked()
        {
        }

        protected virtual void DoWork(object sender, DoWorkEventArgs e)
        {
        }

        protected virtual void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// An override that still wants SearchFinished raised when the search ends must call this
        /// base method.
        /// </summary>
        protected virtual void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (SearchFinished != null)
            {
                SearchFinished(this, new SearchProgressEventArgs(""));
            }
        }

        public void DisplayMessage(string resultMessage)
        {
            if (SearchFinished != null)
            {
                SearchFinished(this, new SearchProgressEventArgs(resultMessage));
            }
        }

        /// <summary>
        /// Returns 1 when no handler is subscribed, the same value ResultPanel starts with.
        /// </summary>
        public int GetSearchResultPanelIndex()
        {
            if (GetSearchResultPanelNumber != null)
            {
                return GetSearchResultPanelNumber(this, new EventArgs());
            }
            return 1;
        }
    }
}
