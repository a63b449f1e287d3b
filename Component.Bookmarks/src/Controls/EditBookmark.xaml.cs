/*
 * Dialog window that lets the user edit a bookmark's name and comment. The caller assigns Bookmark
 * before showing it. On load the window copies the bookmark's name and comment into the text boxes
 * and, for Bible or book bookmarks that have a stored location, shows a readable form of that
 * location. Saving writes the text back into the same Bookmark object, or into a new text bookmark
 * if none was given, and sets DialogResult to true; cancelling only closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Component.Bookmarks.Events;
using Component.Bookmarks.Data;
using Component.Bookmarks.Properties;

namespace Component.Bookmarks.Controls
{
    /// <summary>
    /// Interaction logic for EditBookmark.xaml
    /// </summary>
    public partial class EditBookmark : Window
    {
        #region properties

        public Bookmark Bookmark
        {
            get;
            set;
        }

        #endregion 
        #region constructor


        public EditBookmark()
        {
            InitializeComponent();
            Title = Properties.Resources.TitleBookmark;
            // Filling the controls waits for Loaded because the caller sets Bookmark after
            // construction but before the window is shown.
            Loaded +=
                new RoutedEventHandler(EditBookmark_Loaded);
        }

        private void EditBookmark_Loaded(object sender, RoutedEventArgs e)
        {
            if (Bookmark != null)
            {
                _txtBookmarkTitle.Text = Bookmark.Name;
                _txtBookmarkComment.Text = Bookmark.Text;
                // Only Bible and book locations are parsed into readable text; File, WebAddress
                // and Text bookmarks leave the location label as it is.
                switch (Bookmark.Type)
                {
                    case BookmarkType.BibleLocation:
                        if (!String.IsNullOrEmpty(Bookmark.Location))
                        {
                            Source.BibleData.VerseRangeCollection verseRanges =
                                new Source.BibleData.VerseRangeCollection(
                                Bookmark.Location);
                            _bookmarkLocation.Content = verseRanges.ToString(false);
                        }
                        break;
                    case BookmarkType.BookLocation:
                        if (!String.IsNullOrEmpty(Bookmark.Location))
                        {
                            Source.BookData.BookLocation bookLocation =
                                   new Source.BookData.BookLocation(
                                                    Bookmark.Location);

                            _bookmarkLocation.Content = bookLocation.GetReadableLocation(true);
                        }
                        break;
                }
            }
        }
        #endregion
        #region events


        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void _btnCreateBookmark_Click(object sender, RoutedEventArgs e)
        {
            // Without a supplied bookmark a new one of type Text is made; its Location is not set
            // here.
            if (Bookmark == null)
            {
                Bookmark = new Bookmark();
                Bookmark.Type = BookmarkType.Text;
            }

            Bookmark.Name = _txtBookmarkTitle.Text;
            Bookmark.Text = _txtBookmarkComment.Text;
            // ShowDialog then returns true, which tells the caller to persist Bookmark; the cancel
            // path leaves DialogResult unset.
            DialogResult = true;
            Close();
        }
        #endregion
    }
}
