/*
 * Dialog that lists every available book as a selectable entry, takes a commentary title and runs
 * BookCommentaryCreator over the books left selected. The import is called synchronously from the
 * button handler on the UI thread. Progress bar and log text are updated from the processor's
 * events, each handler calling CommonFunctions.DoEvents after its updates. ExBookInfo wraps each
 * book with an IsSelected flag that starts true, so all books are included unless the user clears
 * them.
 */
using Bible.Common;
using Bible.Common.Actions;
using Bible.Module.Common.Plugin.Commands;
using Source.BookData;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Component.BookCommentary.Creator.DockPanel
{
    /// <summary>
    /// Interaction logic for CommentaryCreator.xaml
    /// </summary>
    public partial class CommentaryCreator : Window
    {
        public CommentaryCreator()
        {
            InitializeComponent();

            this.Title = Properties.Resources.TitleCommentaryCreator;
            // Default title from resources; whatever the text box holds at click time becomes the
            // commentary title.
            _txtTitle.Text = Properties.Resources.DefaultCommentaryTitle;
            Collection<ExBookInfo> bookList = new Collection<ExBookInfo>();
            // Every book found is wrapped and starts selected.
            Collection<BookInfo> availableBooks = BookInfo.FindAvailableBooks();
            foreach (BookInfo availableBook in availableBooks)
            {
                bookList.Add(new ExBookInfo(availableBook));
            }
            // The import handler casts ItemsSource back to Collection<ExBookInfo>, so the source
            // must stay of that type.
            cmbBooks.ItemsSource = bookList;
        }

        #region UI control events

        /// <summary>
        /// On clicking Import button creates the commentary from the selected books.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _pbImportProgress.Value = 0;
                // Both buttons stay disabled during the import and are re-enabled only in
                // importProcessor_ImportFinished.
                _btnCancel.IsEnabled = false;
                _btnImport.IsEnabled = false;
                _txtImportedFile.Text = string.Empty;

                IImportProcessor processor = new BookCommentaryCreator();
                // With this handler attached, ProcessFile reports its own failures through
                // ImportFinished instead of throwing.
                processor.ImportFinished += importProcessor_ImportFinished;
                processor.ImportStep += importProcessor_ImportStep;
                Collection<BookInfo> selectedBooks = new Collection<BookInfo>();
                Collection<ExBookInfo> itemsSource = cmbBooks.ItemsSource as Collection<ExBookInfo>;
                foreach (ExBookInfo itemInfo in itemsSource)
                {
                    if (itemInfo.IsSelected)
                    {
                        selectedBooks.Add(itemInfo.BookInfo);
                    }
                }
                // Passes the resource default language for the commentary. Each book's own
                // Language still decides which search pattern is used.
                processor.ProcessFile(selectedBooks, _txtTitle.Text, Properties.Resources.DefaultLanguageCode);

                // Runs after ProcessFile returns, by which time the finished handler has already
                // run and shown its message box.
                _pbImportProgress.Value = _pbImportProgress.Maximum;
            }
            catch (Exception ex)
            {
                MessengerInfoMessage.SendExceptionMessage(this, Properties.Resources.FailedToImportBooksFromText, ex);
            }
        }

        private void importProcessor_ImportStep(object sender, ImportStepEventArgs e)
        {
            if(!string.IsNullOrEmpty(e.Message))
                _txtImportedFile.Text += e.Message + "\r\n";
            // Values above 100 are ignored so the bar is never set past that value; the log line
            // is still appended.
            if (e.ProgressPercentage <= 100)
            {
                _pbImportProgress.Value = e.ProgressPercentage;
            }
            CommonFunctions.DoEvents();
        }
        private void importProcessor_ImportFinished(object sender, ImportFinishedEventArgs e)
        {
            _btnCancel.IsEnabled = true;
            _btnImport.IsEnabled = true;
            // Forwards the processor's message, which is null on success, as an error or status
            // message depending on IsError.
            MessengerInfoMessage.SendMessage(this, e.Message, e.IsError ? MessageType.Error : MessageType.DGStatus);
            CommonFunctions.DoEvents();

            if (e.IsError)
            {
                MessageBox.Show(this, Properties.Resources.ImportFailedText, Properties.Resources.ImportText, MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
            }
            else
            {
                // Forces the bar to 100, since step events stop short of it.
                _pbImportProgress.Value = 100;
                MessageBox.Show(this, Properties.Resources.ImportSucceededText, Properties.Resources.ImportText, MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
            }
        }

        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        #endregion
    }

    /// <summary>
    /// Wraps a book with a selection flag for the book list; only entries with IsSelected true are
    /// passed to the import.
    /// </summary>
    public class ExBookInfo
    {
        public bool IsSelected { get; set;}
        public BookInfo BookInfo { get; set;}

        public ExBookInfo() 
        {
            // New entries start selected.
            IsSelected = true;
        }

        public ExBookInfo(BookInfo bookInfo) : this()
        {
            this.BookInfo = bookInfo;
        }
    }
}
