/*
 * Imports a book file chosen by the user. The file extension selects the processor: .inf uses the
 * legacy processor, and .xls or .xlsx uses the Excel processor. The processor reports progress
 * through ImportStep, which appends to the log text and moves the progress bar, and signals the
 * end through ImportFinished. The Import and Cancel buttons are disabled while an import runs and
 * are enabled again when it finishes or fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Bible.Common.Actions;
using System.Windows.Forms;
using Component.BooksTools.Import;
using Bible.Common;
using Source.BookData;
using Component.BooksTools.Properties;

namespace Component.BooksTools.DockPanel
{
	/// <summary>
	/// Interaction logic for BooksImport.xaml
	/// </summary>
	public partial class BooksImport : Window
	{ 
		#region Private Variables

		private OpenFileDialog _dlgOpenFileDialog;

		#endregion

		public BooksImport()
		{
			InitializeComponent();
			Title = Properties.Resources.TitleBooksImport;
			_dlgOpenFileDialog = new OpenFileDialog();
			_dlgOpenFileDialog.DefaultExt = "inf";
			_dlgOpenFileDialog.Filter = Properties.Resources.BooksSourceFileFilter;
			_dlgOpenFileDialog.Title = Properties.Resources.OpenFileText;
		}

		#region Private Methods

		private void _btnImport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				_btnCancel.IsEnabled = false;
				_btnImport.IsEnabled = false;
				_txtImportedFile.Text = string.Empty;
				// The extension is compared in lower case, so "book.XLSX" gives ".xlsx" and
				// selects the Excel processor.
				string ext = Path.GetExtension(_txtFilePath.Text);
				IImportProcessor importProcessor = null;
				switch (ext.ToLower())
				{
					case ".inf":
						importProcessor = new LegacyImportProcessor();
						break;
					case ".xlsx":
					case ".xls":
						importProcessor = new ExcelImportProcessor();
						break;
					default:
						// Any other extension throws, and the catch below enables the buttons
						// again and reports the failure.
						throw new FileFormatException();
				}
				// Handlers are attached to a new processor on each click, before ProcessFile, so
				// events raised during processing reach this window.
				importProcessor.ImportFinished += new ImportFinishedEventHandler(importProcessor_ImportFinished);
				importProcessor.ImportStep += new ImportStepEventHandler(importProcessor_ImportStep);
				importProcessor.ProcessFile(_txtFilePath.Text, _txtTitle.Text, _txtAuthors.Text);
				// Set to the maximum after ProcessFile returns, whatever percentage was last
				// reported.
				_pbImportProgress.Value = _pbImportProgress.Maximum;
			}
			catch (Exception ex)
			{
				// The buttons are enabled here as well, because the error may come before
				// ImportFinished is raised.
				_btnCancel.IsEnabled = true;
				_btnImport.IsEnabled = true;
				MessengerInfoMessage.SendExceptionMessage(this, string.Format(Properties.Resources.FailedToImportBooksFromText, _txtFilePath.Text.Trim()), ex);
			}
		}
		
		private void importProcessor_ImportStep(object sender, ImportStepEventArgs e)
		{
			if(!string.IsNullOrEmpty(e.Message))
			{
				// Each message is appended as a separate line.
				_txtImportedFile.Text += e.Message + "\r\n";
			}
			// Values above 100 are ignored, and the bar keeps its previous value.
			if(e.ProgressPercentage <= 100)
			{
				_pbImportProgress.Value = e.ProgressPercentage;
			}
			CommonFunctions.DoEvents();
		}
		
		void importProcessor_ImportFinished(object sender, ImportFinishedEventArgs e)
		{
			_btnCancel.IsEnabled = true;
			_btnImport.IsEnabled = true;
			MessengerInfoMessage.SendMessage(this, e.Message, e.IsError? MessageType.Error: MessageType.Information);
			CommonFunctions.DoEvents();
			if (e.IsError)
			{
				System.Windows.MessageBox.Show(this, Properties.Resources.ImportFailedText, Properties.Resources.ImportText, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				_pbImportProgress.Value = 100;
				System.Windows.MessageBox.Show(this, Properties.Resources.ImportSucceededText, Properties.Resources.ImportText, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}
		#endregion

		#region Event Handlers
		private void _btnSelectFile_Click(object sender, RoutedEventArgs e)
		{
			if (_dlgOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				_txtFilePath.Text = _dlgOpenFileDialog.FileName;
				string ext = Path.GetExtension(_txtFilePath.Text);
				switch (ext.ToLower())
				{
					case ".xlsx":
					case ".xls":
						// Title and author are disabled for Excel files, but their text is still
						// passed to ProcessFile. Any other extension enables them.
						_txtAuthors.IsEnabled = false;
						_txtTitle.IsEnabled = false;
						break;
					case ".inf":
					default:
						_txtAuthors.IsEnabled = true;
						_txtTitle.IsEnabled = true;
						break;
				}
			}
		}

		private void _btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		#endregion
	}
}
