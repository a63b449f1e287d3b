/*
 * Imports one Bible file: the path is picked in the open-file dialog or typed, Import chooses an
 * importer by the file's extension and calls ProcessFile, and the two handlers show the importer's
 * progress and result. Import and Cancel stay disabled from the start of an import until
 * ImportFinished arrives or an exception reaches the catch.
 */
using System;
using System.IO;
using System.Windows;
using Bible.Common;
using Bible.Common.Actions;
using Component.BibleTools.Import;
using Microsoft.Win32;

namespace Component.BibleTools.Controls
{
    /// <summary>
    /// Imports a Bible from a Zefania XML file or from a legacy settings file with its text files.
    /// </summary>
    public partial class BibleImport : Window
    {
        #region Private Variables

        private OpenFileDialog _dlgOpenFileDialog;

        #endregion

        public BibleImport()
        {
            InitializeComponent();
            Title = Properties.Resources.TitleBibleImport;
            _dlgOpenFileDialog = new OpenFileDialog();
            _dlgOpenFileDialog.DefaultExt = "xml";
            _dlgOpenFileDialog.Filter = Properties.Resources.BibleSourceFileFilter;
            _dlgOpenFileDialog.Title = Properties.Resources.OpenFileText;
        }

        #region Private Methods

        private void _btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _btnCancel.IsEnabled = false;
                _btnImport.IsEnabled = false;
                // The log and the bar are cleared so that a repeated import in the same window
                // starts from an empty state.
                _txtImportedFile.Text = string.Empty;
                _pbImportProgress.Value = 0;
                // An XML file is a Zefania Bible; any other file is taken as the settings file of
                // the legacy format, beside which its .txt/.trn and .tin files lie.
                IImportProcessor importProcessor;
                // The extension is compared without regard to case: for example "kjv.XML" goes to
                // the Zefania importer, while "kjv.dat" goes to the legacy one.
                if (Path.GetExtension(_txtFilePath.Text).Equals(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    importProcessor = new ZefaniaImportProcessor();
                }
                else
                {
                    importProcessor = new LegacyImportProcessor();
                }
                // Both processors raise their events without a null check, so both handlers are
                // attached before the import starts.
                importProcessor.ImportFinished += new ImportFinishedEventHandler(importProcessor_ImportFinished);
                importProcessor.ImportStep += new ImportStepEventHandler(importProcessor_ImportStep);
                importProcessor.ProcessFile(_txtFilePath.Text.Trim());
            }
            catch (Exception ex)
            {
                // Reached when creating or running the importer throws; the buttons are restored
                // here because ImportFinished is the only other place that restores them.
                _btnCancel.IsEnabled = true;
                _btnImport.IsEnabled = true;
                MessengerInfoMessage.SendExceptionMessage(this, string.Format(Properties.Resources.FailedToImportBibleFromText, _txtFilePath.Text.Trim()), ex);
            }
        }

        private void importProcessor_ImportStep(object sender, ImportStepEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Message))
            {
                _txtImportedFile.AppendText(e.Message + "\r\n");
            }
            // A percentage above 100 is skipped and the bar keeps its last value; lower values,
            // zero included, are shown as given.
            if (e.ProgressPercentage <= 100)
            {
                _pbImportProgress.Value = e.ProgressPercentage;
            }
            CommonFunctions.DoEvents();
        }

        /// <summary>
        /// The buttons come back whatever the outcome, and the message goes to the log and to the
        /// messenger, as an error or as information, before the message box.
        /// </summary>
        void importProcessor_ImportFinished(object sender, ImportFinishedEventArgs e)
        {
            _btnCancel.IsEnabled = true;
            _btnImport.IsEnabled = true;
            _txtImportedFile.AppendText(e.Message + "\r\n");
            MessengerInfoMessage.SendMessage(this, e.Message, e.IsError ? MessageType.Error : MessageType.Information);
            CommonFunctions.DoEvents();
            if (e.IsError)
            {
                MessageBox.Show(this, Properties.Resources.ImportFailedText, Properties.Resources.ImportText, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // On success the bar is set to full, since the last step may have reported less
                // than 100.
                _pbImportProgress.Value = 100;
                MessageBox.Show(this, Properties.Resources.ImportSucceededText, Properties.Resources.ImportText, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The path box changes only when the dialog returns true; a cancelled dialog leaves a
        /// typed path as it was.
        /// </summary>
        private void _btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            if (_dlgOpenFileDialog.ShowDialog(this) == true)
            {
                _txtFilePath.Text = _dlgOpenFileDialog.FileName;
            }
        }

        /// <summary>
        /// Closes the window; the button is disabled while an import runs.
        /// </summary>
        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
