/*
 * A WPF panel that shows bookmark groups and their bookmarks in a tree, and uses toolbar buttons,
 * the Delete key and double-click to add, edit, remove and open items. It also joins other panels'
 * context menus: MessengerExtendCommand_Results answers a matching request with a submenu listing
 * the groups and keeps the request in _documentToBeBookmarked. menuItem_Click later turns that
 * stored request into a prefilled Bookmark for the chosen group. Adding and editing go through
 * modal dialogs, and new items reach the tree only after saving them does not throw. Opening a
 * bookmark is left to OpenBookmark subscribers.
 */
using System;
using System.Windows.Controls;
using Bible.Common;
using Bible.Controls;
using System.Collections.Generic;
using Component.Bookmarks.Controls;
using Component.Bookmarks.Data;
using Bible.Common.Actions;
using Component.Bookmarks.Properties;
using Source.BibleData;
using System.Windows;
using System.Collections.ObjectModel;
using Source.BookData;
using System.Windows.Input;
using Component.Bookmarks.Events;

namespace Component.Bookmarks.DockPanels
{
    public partial class BookmarksControlWPF : UserControl
    {
        /// <summary>
        /// Holds the last context-menu request that passed the type filter, and each new one
        /// overwrites it, so a click uses the most recent. It is set before the group check, so it
        /// is replaced even when no submenu is added.
        /// </summary>
        private ExtendCommandEventArgs _documentToBeBookmarked;
        /// <summary>
        /// Once loaded, this is the same instance as the tree's ItemsSource; other handlers reach
        /// it by casting ItemsSource.
        /// </summary>
        private ObservableCollection<BookmarkGroup> _bookmarkGroups;

        internal BookmarksControlWPF()
        {
            InitializeComponent();

            this.KeyUp +=new KeyEventHandler(BookmarksControlWPF_KeyUp);

            // Move loading of the child nodes to a delayed background loading, because it takes big amount of time.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    // Take the time to load the treeview of bookmarks here.
                    _bookmarkGroups = BookmarkGroup.GetBookmarkGroups();
                    // ItemsSource stays null until this background callback runs, and the
                    // context-menu subscription comes after it, so no submenu can be offered
                    // before the groups are loaded.
                    _treeBookmarks.ItemsSource = _bookmarkGroups;

                    // Subscribe to the context menu extending event.
                    MessengerExtendCommand.Results += new ExtendCommandEventHandler(MessengerExtendCommand_Results);
                }));
        }

        /// <summary>
        /// Delete acts like the matching toolbar remove button: a group is deleted from the store
        /// and from the root collection, and a bookmark from the store and from its Parent's
        /// Children. No confirmation is asked.
        /// </summary>
        private void BookmarksControlWPF_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (_treeBookmarks.SelectedItem != null)
                {
                    // The as-casts tell the two node kinds apart, and an item that is neither is
                    // ignored.
                    BookmarkGroup bookmarkGroup = _treeBookmarks.SelectedItem as BookmarkGroup;
                    if (bookmarkGroup != null)
                    {
                        // Remove the group.
                        bookmarkGroup.RemoveBookamrkGroup();
                        ((ObservableCollection<BookmarkGroup>)_treeBookmarks.ItemsSource).Remove(bookmarkGroup);
                    }
                    else
                    {
                        Bookmark singleBookmark = _treeBookmarks.SelectedItem as Bookmark;
                        if (singleBookmark != null)
                        {
                            // Remove the bookmark.
                            singleBookmark.RemoveBookamrk();
                        }
                    }
                }
            }
        }
                
#region Events

        /// <summary>
        /// Occurs when a bookmark needs to be opened.
        /// </summary>
        internal event OpenBookmarkEventHandler OpenBookmark;

#endregion

#region Method Handlers

        /// <summary>
        /// Handles the ExtendCommand event of the MessengerExtendCommand control.
        /// </summary>
        /// <param name="senderName">Name of the sender.</param>
        /// <param name="e">The <see cref="Bible.Common.Actions.ExtendCommandEventArgs"/> instance containing the event data.</param>
        private void MessengerExtendCommand_Results(string senderName, ExtendCommandEventArgs e)
        {
            // Only context menus for a non-null document of these six types get the submenu; other
            // requests are left untouched.
            if (e.CommandTypeToExtend == CommandToExtendType.ContextMenu
                && e.Document != null
                && (e.DocumentType == DocumentType.Bible
                    || e.DocumentType == DocumentType.Text
                    || e.DocumentType == DocumentType.BibleLocation
                    || e.DocumentType == DocumentType.Image
                    || e.DocumentType == DocumentType.Book
                    || e.DocumentType == DocumentType.Library))
            {
                _documentToBeBookmarked = e;

                ObservableCollection<BookmarkGroup> bookmarksGroups = _treeBookmarks.ItemsSource as ObservableCollection<BookmarkGroup>;
                // With no groups, or before loading, nothing is added because there is no group to
                // put the bookmark in.
                if (bookmarksGroups != null && bookmarksGroups.Count > 0)
                {
                    // There is one root item whose header is the bookmark command resource
                    // followed by the document title, and each group becomes a sub-item under it.
                    Collection<object> commandsCollection = new Collection<object>();
                    MenuItem rootMenuItem = new MenuItem();
                    rootMenuItem.Header = String.Format("{0} {1}", Component.Bookmarks.Properties.Resources.CommandBookmark, e.DocumentTitle);
                    commandsCollection.Add(rootMenuItem);
                    foreach (BookmarkGroup bookmarkGroup in bookmarksGroups)
                    {
                        MenuItem menuItem = new MenuItem();
                        menuItem.Click += menuItem_Click;
                        menuItem.Header = bookmarkGroup.Name;
                        // Tag carries the group to menuItem_Click, which reads it back to learn
                        // where the new bookmark goes.
                        menuItem.Tag = bookmarkGroup;
                        AutoGreyableImage menuItemImage = new AutoGreyableImage();
                        // A group without its own icon shows the shared Bookmarks16 resource, and
                        // one with an icon gets a clone of it.
                        if (bookmarkGroup.Image != null)
                        {
                            menuItemImage.Source = bookmarkGroup.Image.Clone();
                        }
                        else
                        {
                            menuItemImage.Source = CommonFunctions.GetImage(Component.Bookmarks.Properties.Resources.Bookmarks16);
                        }
                        menuItem.Icon = menuItemImage;
                        rootMenuItem.Items.Add(menuItem);
                    }

                    // Hands the single root item back to the requester through the event args.
                    e.AddCommands(commandsCollection);
                }
            }
        }


        /// <summary>
        /// Handles the Click event of the menuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void menuItem_Click(object sender, RoutedEventArgs e)
        {
            // Builds a bookmark from the stored request. Name falls back to "New Bookmark" when
            // the title is empty, Text is copied only when non-empty, and Location and Type depend
            // on the document type. Types without a matching branch leave Location null and Type
            // unassigned.
            MenuItem menuItem = sender as MenuItem;
            Bookmark newBookmark = new Bookmark();
            if (String.IsNullOrEmpty(_documentToBeBookmarked.DocumentTitle))
            {
                newBookmark.Name = "New Bookmark";
            }
            else
            {
                newBookmark.Name = _documentToBeBookmarked.DocumentTitle;
            }
            if (!String.IsNullOrEmpty(_documentToBeBookmarked.Text))
            {
                newBookmark.Text = _documentToBeBookmarked.Text;
            }

            switch (_documentToBeBookmarked.DocumentType)
            {
                case DocumentType.Bible:
                case DocumentType.BibleLocation:
                case DocumentType.VerseRange:
                    // Location becomes the document's ToString only for a verse number, a range or
                    // a range collection; any other object leaves the bookmark without a Location
                    // or Type.
                    if (_documentToBeBookmarked.Document is VerseNumber || _documentToBeBookmarked.Document is VerseRange || _documentToBeBookmarked.Document is VerseRangeCollection)
                    {
                        newBookmark.Location = _documentToBeBookmarked.Document.ToString();
                        newBookmark.Type = BookmarkType.BibleLocation;
                    }
                    break;

                case DocumentType.Book:
                case DocumentType.BookLocation:
                     // Prefers the resource location of an IBookLocalizable, then a BookLocation's
                     // own string. Type becomes BookLocation even if neither matched and Location
                     // stays null.
                     IBookLocalizable bookLocalizable = _documentToBeBookmarked.Document as IBookLocalizable;
                     if (bookLocalizable != null)
                     {
                         newBookmark.Location = bookLocalizable.ResourceLocation.ToString();
                     }
                     else
                     {
                         BookLocation bookLocation = _documentToBeBookmarked.Document as BookLocation;
                         if (bookLocation != null)
                         {
                             newBookmark.Location = bookLocation.ToString();
                         }
                     }
                     newBookmark.Type = BookmarkType.BookLocation;
                    break;

                case DocumentType.Text:
                    // The document's string is a fallback used only when the request carried no
                    // Text.
                    if(String.IsNullOrEmpty(newBookmark.Text) && _documentToBeBookmarked.Document != null)
                    {
                        newBookmark.Text = _documentToBeBookmarked.Document.ToString();
                    }
                    newBookmark.Type = BookmarkType.Text;
                    break;

                case DocumentType.File:
                case DocumentType.Image:
                case DocumentType.Audio:
                case DocumentType.Video:
                    string documentAsString = (string)_documentToBeBookmarked.Document;
                    // IndexOf returning 1 means the string starts with a drive letter, as in
                    // C:\folder. A relative or network path fails the test, and the bookmark gets
                    // no Location or Type.
                    if (documentAsString.IndexOf(":\\") == 1)
                    {
                        newBookmark.Location = _documentToBeBookmarked.Document.ToString();
                        newBookmark.Type = BookmarkType.File;
                    }
                    break;

                case DocumentType.WebAddress:
                    if (_documentToBeBookmarked.Document is String)
                    {
                        string webAddress = (string)_documentToBeBookmarked.Document;
                        webAddress = webAddress.TrimStart();
                        // Only the check uses the copy with leading white space trimmed; Location
                        // gets the untrimmed document string. Only http and https addresses, in
                        // any letter case, are kept.
                        if (webAddress.StartsWith("http://",StringComparison.OrdinalIgnoreCase)
                            || webAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                        {
                            newBookmark.Location = _documentToBeBookmarked.Document.ToString();
                            newBookmark.Type = BookmarkType.WebAddress;
                        }
                    }
                    break;

                // These types produce a bookmark with only Name and, if given, Text.
                case DocumentType.Annotator:
                case DocumentType.Dispatcher:
                case DocumentType.Game:
                case DocumentType.GameControl:
                case DocumentType.HtmlRenderer:
                case DocumentType.Library:
                case DocumentType.Maintenance:
                case DocumentType.Options:
                    break;
            }

            // The group comes from the Tag set when the submenu was built, and the editor dialog
            // decides whether the bookmark is kept.
            BookmarkGroup bookmarkGroup = menuItem.Tag as BookmarkGroup;
            OpenBookmarkItemEditorToAddBookmark(bookmarkGroup, newBookmark);

        }

        #endregion

        #region Control Handlers

        private void _treeBookmarks_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a double-click made while the left button is held opens the item.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                OpenSelectedItem();
            }
        }

        /// <summary>
        /// A group selection enables group edit and remove plus adding a bookmark. Any other
        /// selection enables bookmark edit and remove, and no selection disables all five. The
        /// group add button is never changed here.
        /// </summary>
        private void _treeBookmarks_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            // Enable or disable relevant toolbar items.
            if (_treeBookmarks.SelectedItem != null)
            {
                if (_treeBookmarks.SelectedItem is BookmarkGroup)
                {
                    _tsBookmarkGroupRemove.IsEnabled = true;
                    _tsBookmarkGroupEdit.IsEnabled = true;
                    _tsBookmarItemkAdd.IsEnabled = true;
                    _tsBookmarkItemRemove.IsEnabled = false;
                    _tsBookmarItemkEdit.IsEnabled = false;
                }
                else
                {
                    _tsBookmarkItemRemove.IsEnabled = true;
                    _tsBookmarItemkEdit.IsEnabled = true;
                    _tsBookmarItemkAdd.IsEnabled = false;
                    _tsBookmarkGroupRemove.IsEnabled = false;
                    _tsBookmarkGroupEdit.IsEnabled = false;
                }
            }
            else
            {
                _tsBookmarkGroupRemove.IsEnabled = false;
                _tsBookmarkGroupEdit.IsEnabled = false;
                _tsBookmarkItemRemove.IsEnabled = false;
                _tsBookmarItemkEdit.IsEnabled = false;
                _tsBookmarItemkAdd.IsEnabled = false;
            }
        }

        /// <summary>
        /// Takes the same steps as the Delete key for a group, and a selected bookmark is ignored.
        /// </summary>
        private void _tsBookmarkGroupRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_treeBookmarks.SelectedItem != null)
            {
                BookmarkGroup bookmarkGroup = _treeBookmarks.SelectedItem as BookmarkGroup;
                if (bookmarkGroup != null)
                {
                    // Remove the group.
                    bookmarkGroup.RemoveBookamrkGroup();
                    ((ObservableCollection<BookmarkGroup>)_treeBookmarks.ItemsSource).Remove(bookmarkGroup);
                }
            }
        }

        /// <summary>
        /// The group is saved before it is added to the tree, so a save that throws leaves the tree
        /// unchanged. The failure is reported both to the message channel and in a message box.
        /// </summary>
        private void _tsBookmarkGroupAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            EditBookmarkGroup editBookmarkGroup = new EditBookmarkGroup();
            editBookmarkGroup.Owner = Window.GetWindow(this);
            if (editBookmarkGroup.ShowDialog() == true)
            {
                try
                {
                    editBookmarkGroup.BookmarkGroup.CreateBookmarkGroup();
                    ((ObservableCollection<BookmarkGroup>)_treeBookmarks.ItemsSource).Add(editBookmarkGroup.BookmarkGroup);
                }
                catch (Exception ex)
                {
                    MessengerInfoMessage.SendExceptionMessage(Component.Bookmarks.Properties.Resources.ModuleName, Component.Bookmarks.Properties.Resources.FailedToAddBookmarkGroupMessageText, ex);
                    MessageBox.Show(CommonFunctions.FindWindow(this), Component.Bookmarks.Properties.Resources.FailedToAddBookmarkGroupMessageText, Component.Bookmarks.Properties.Resources.ErrorText);
                }
            }
        }

        private void _tsRefresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void _tsOpen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenSelectedItem();
        }


        #endregion

        #region Helper Methods

        /// <summary>
        /// The dialog gets the selection as a group, which is null if a bookmark is selected. After
        /// OK, whatever group the dialog returns is saved, and failures are reported the same way
        /// as when adding.
        /// </summary>
        private void _tsBookmarkGroupEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            EditBookmarkGroup editBookmarkGroup = new EditBookmarkGroup();
            editBookmarkGroup.Owner = Window.GetWindow(this);
            editBookmarkGroup.BookmarkGroup = _treeBookmarks.SelectedItem as BookmarkGroup;
            if (editBookmarkGroup.ShowDialog() == true)
            {
                try
                {
                    editBookmarkGroup.BookmarkGroup.UpdateBookmarkGroup();
                }
                catch (Exception ex)
                {
                    MessengerInfoMessage.SendExceptionMessage(Component.Bookmarks.Properties.Resources.ModuleName, Component.Bookmarks.Properties.Resources.FailedToUpdateBookmarkGroupMessageText, ex);
                    MessageBox.Show(CommonFunctions.FindWindow(this), Component.Bookmarks.Properties.Resources.FailedToUpdateBookmarkGroupMessageText, Component.Bookmarks.Properties.Resources.ErrorText);
                }
            }
        }

        private void _tsBookmarItemkAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_treeBookmarks.SelectedItem != null)
            {
                BookmarkGroup bookmarkGroup = _treeBookmarks.SelectedItem as BookmarkGroup;
                // The NodeType check confirms a second time, beyond the cast, that the node is a
                // group.
                if (bookmarkGroup != null && bookmarkGroup.NodeType == BookmarkNodeType.Group)
                {
                    OpenBookmarkItemEditorToAddBookmark(bookmarkGroup, null);
                }
            }
        }

        /// <summary>
        /// The toolbar calls this with no bookmark, and the context menu calls it with a prefilled
        /// one. After OK, the dialog's Bookmark, not the argument, is saved with its Parent set and
        /// only then added to the group's Children. A failed save is reported and nothing is added.
        /// </summary>
        private void OpenBookmarkItemEditorToAddBookmark(BookmarkGroup bookmarkGroup, Bookmark bookmark)
        {
             EditBookmark editBookmarkItem = new EditBookmark();
            editBookmarkItem.Owner = Window.GetWindow(this);
            editBookmarkItem.Bookmark = bookmark;

            if (editBookmarkItem.ShowDialog() == true)
            {
                try
                {
                    bookmarkGroup.CreateNewBookmark(editBookmarkItem.Bookmark);
                    bookmarkGroup.Children.Add(editBookmarkItem.Bookmark);
                }
                catch (Exception ex)
                {
                    MessengerInfoMessage.SendExceptionMessage(Component.Bookmarks.Properties.Resources.ModuleName, Component.Bookmarks.Properties.Resources.FailedToAddBookmarkMessageText, ex);
                    MessageBox.Show(CommonFunctions.FindWindow(this), Component.Bookmarks.Properties.Resources.FailedToAddBookmarkMessageText, Component.Bookmarks.Properties.Resources.ErrorText);
                }
            }
        }

        /// <summary>
        /// The bookmark removes itself from the store and from its Parent's Children, and a
        /// selected group is ignored.
        /// </summary>
        private void _tsBookmarkItemRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_treeBookmarks.SelectedItem != null)
            {
                Bookmark bookmarkItem = _treeBookmarks.SelectedItem as Bookmark;
                if (bookmarkItem != null)
                {
                    bookmarkItem.RemoveBookamrk();
                }
            }
        }

        /// <summary>
        /// After OK, the dialog's Bookmark is saved through CreateOrUpdateBookmark, and failures
        /// are reported the same way as when adding.
        /// </summary>
        private void _tsBookmarItemkEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            EditBookmark editBookmarkItem = new EditBookmark();
            editBookmarkItem.Owner = Window.GetWindow(this);
            editBookmarkItem.Bookmark = _treeBookmarks.SelectedItem as Bookmark;

            if (editBookmarkItem.ShowDialog() == true)
            {
                try
                {
                    editBookmarkItem.Bookmark.Update();
                }
                catch (Exception ex)
                {
                    MessengerInfoMessage.SendExceptionMessage(Component.Bookmarks.Properties.Resources.ModuleName, Component.Bookmarks.Properties.Resources.FailedToUpdateBookmarkMessageText, ex);
                    MessageBox.Show(CommonFunctions.FindWindow(this), Component.Bookmarks.Properties.Resources.FailedToUpdateBookmarkMessageText, Component.Bookmarks.Properties.Resources.ErrorText);
                }
            }
        }

        /// <summary>
        /// Opens the selected item.
        /// </summary>
        private void OpenSelectedItem()
        {
            // Nothing happens without an OpenBookmark subscriber or when a group is selected; only
            // bookmarks are opened, through the event.
            if (OpenBookmark != null && _treeBookmarks.SelectedItem != null)
            {
                Bookmark bookmark = _treeBookmarks.SelectedItem as Bookmark;
                if (bookmark != null)
                {
                    OpenBookmark(this, new OpenBookmarkEventArgs(bookmark));
                }
            }
        }

        #endregion
    }
}
