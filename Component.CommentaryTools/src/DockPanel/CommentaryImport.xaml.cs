/*
 * Imports one legacy commentary file into the program from a window. The user picks a file, and
 * the import button runs a LegacyImportProcessor on the UI thread. The processor's step events
 * fill the log text and the progress bar, and its finished event reports the result. The Cancel
 * and Import buttons stay disabled from the click until the finished handler or the click's catch
 * enables them again.
 */
using System;
using System.Windows;
using Bible.Common;
using Bible.Common.Actions;
using Component.CommentaryTools.Import;
using Microsoft.Win32;

namespace Component.CommentaryTools.DockPanel
{
    /// <summary>
    /// Interaction logic for CommentaryImport.xaml
    /// </summary>
    public partial class CommentaryImport : Window
    {
        #region Private Variables

        /// <summary>
        /// Created once in the constructor, so its filter and title are set only there and the
        /// dialog is reused for every pick.
        /// </summary>
        private OpenFileDialog _dlgOpenFileDialog;

        #endregion

        public CommentaryImport()
        {
            InitializeComponent();
            Title = Properties.Resources.TitleCommentaryImport;
            _dlgOpenFileDialog = new OpenFileDialog();
            _dlgOpenFileDialog.Filter = Properties.Resources.CommentarySourceFileFilter;
            _dlgOpenFileDialog.Title = Properties.Resources.OpenFileText;
        }

        #region Private Methods

        private void _btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabled before the import starts; importProcessor_ImportFinished or the catch
                // below enables them again.
                _btnCancel.IsEnabled = false;
                _btnImport.IsEnabled = false;
                _txtImportedFile.Text = string.Empty;
                _pbImportProgress.Value = 0;

                // A new processor is made and subscribed on each click, so the handlers are never
                // attached twice to the same processor.
                IImportProcessor importProcessor = new LegacyImportProcessor();
                importProcessor.ImportFinished += new ImportFinishedEventHandler(importProcessor_ImportFinished);
                importProcessor.ImportStep += new ImportStepEventHandler(importProcessor_ImportStep);
                // Runs on the UI thread; the result arrives through ImportFinished before this
                // returns.
                importProcessor.ProcessFile(_txtFilePath.Text, _chkGrouppedNumbering.IsChecked == true);
            }
            catch (Exception ex)
            {
                _btnCancel.IsEnabled = true;
                _btnImport.IsEnabled = true;
                MessengerInfoMessage.SendExceptionMessage(this, string.Format(Properties.Resources.FailedToImportCommentaryFromText, _txtFilePath.Text.Trim()), ex);
            }
        }

        private void importProcessor_ImportStep(object sender, ImportStepEventArgs e)
        {
            // A step may carry no text and only a progress value; only steps with text are added
            // to the log.
            if (!string.IsNullOrEmpty(e.Message))
            {
                _txtImportedFile.Text += e.Message + "\r\n";
            }
            // A value above 100 is ignored, leaving the bar at its last value.
            if (e.ProgressPercentage <= 100)
            {
                _pbImportProgress.Value = e.ProgressPercentage;
            }
            CommonFunctions.DoEvents();
        }

        void importProcessor_ImportFinished(object sender, ImportFinishedEventArgs e)
        {
            _btnCancel.IsEnabled = true;
            _btnImport.IsEnabled = true;
            MessengerInfoMessage.SendMessage(this, e.Message, e.IsError ? MessageType.Error : MessageType.Information);
            CommonFunctions.DoEvents();
            // A failed import's message is added to the log. A successful import sends no message,
            // so only the bar is moved to 100.
            if (e.IsError)
            {
                _txtImportedFile.Text += e.Message + "\r\n";
                MessageBox.Show(this, Properties.Resources.ImportFailedText, Properties.Resources.ImportText, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                _pbImportProgress.Value = 100;
                MessageBox.Show(this, Properties.Resources.ImportSucceededText, Properties.Resources.ImportText, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #endregion

        #region Event Handlers

        private void _btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns a nullable bool, and only true sets the path. Cancelling the
            // dialog keeps the path already entered.
            if (_dlgOpenFileDialog.ShowDialog(this) == true)
            {
                _txtFilePath.Text = _dlgOpenFileDialog.FileName;
            }
        }

        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
