/*
 * Lets the user pick a commentary, walk the book, chapter and verse of the first selected Bible,
 * add, edit or delete that verse's comments, and change the commentary's language. Edits are not
 * written at once. Whenever the shown verse, the commentary or the window is left,
 * SaveCurrentChangeToSaveLater stages every shown comment in _modifiedComments, while deletions
 * wait in _commentsToDelete. SaveCurrentChanges writes both lists and the commentary info on OK or
 * after a Yes in the save prompt. ReadNewComments overlays the staged lists on comments read back
 * from the commentary, so pending edits stay visible when moving between verses. The
 * _isChangingCommentary flag mutes the handlers and staging while the code itself swaps lists or
 * selections.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bible.Common.Data;
using Source.BibleData;
using Source.CommentaryData;

namespace Component.CommentaryTools.DockPanel
{
    /// <summary>
    /// Interaction logic for CommentaryEditor.xaml
    /// </summary>
    public partial class CommentaryEditor : Window
    {
        /// <summary>
        /// First Bible in the "SelectedBibles" setting; it supplies the book list and the chapter
        /// label text. It stays null when that setting is absent or empty.
        /// </summary>
        private BibleInfo _leadingBible;
        /// <summary>
        /// Guard set while the code itself changes the commentary, language or comment lists. The
        /// selection handlers and SaveCurrentChangeToSaveLater return early while it is true, so
        /// those changes are not taken for user edits.
        /// </summary>
        private bool _isChangingCommentary;
        /// <summary>
        /// Set by a language choice or a key event on the commentary info, and reset only after
        /// SaveCurrentChanges has written the info.
        /// </summary>
        private bool _commentaryInfoChanged;
        /// <summary>
        /// Comments staged for saving, at most one per CommentId; staging again replaces the
        /// earlier entry that has the same id.
        /// </summary>
        private Collection<Comment> _modifiedComments;
        /// <summary>
        /// Comments removed by the user. The next save deletes them from the commentary before it
        /// writes the staged updates.
        /// </summary>
        private Collection<Comment> _commentsToDelete;

        public CommentaryEditor()
        {
            InitializeComponent();

            // Offers every neutral culture, sorted by its native name, as a commentary language.
            var cultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.NeutralCultures);
            cmbLanguages.ItemsSource = cultures.OrderBy(l => l.NativeName);
            this.Closing += new System.ComponentModel.CancelEventHandler(CommentaryEditor_Closing);

            this.Title = Properties.Resources.TitleCommentaryEditor;
            _modifiedComments = new Collection<Comment>();
            _commentsToDelete = new Collection<Comment>();

            this.Loaded += new RoutedEventHandler(CommentaryEditor_Loaded);
        }

        /// <summary>
        /// Runs for every close, including the Close calls of both buttons. Pending work is staged
        /// first, so edits still in the visible list count as pending.
        /// </summary>
        void CommentaryEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveCurrentChangeToSaveLater();
            if (((_modifiedComments != null && _modifiedComments.Count > 0) ||
                 (_commentsToDelete != null && _commentsToDelete.Count > 0)) || _commentaryInfoChanged)
            {
                // Yes saves to the commentary selected now, No closes without saving, and Cancel
                // or dismissing the box keeps the window open.
                switch (
                    MessageBox.Show(this, Properties.Resources.AskToSaveCurrentChanges,
                                    Properties.Resources.SaveChangesText, MessageBoxButton.YesNoCancel,
                                    MessageBoxImage.Question, MessageBoxResult.Yes))
                {
                    case MessageBoxResult.Yes:
                        if (cmbCommentaries.SelectedItem != null)
                        {
                            var currentCommentary = cmbCommentaries.SelectedItem as CommentaryInfo;
                            this.SaveCurrentChanges(currentCommentary);
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Cancel:
                    default:
                        e.Cancel = true;
                        break;
                }
                _isChangingCommentary = false;
            }
        }

        void CommentaryEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Filling the commentary list under the guard keeps its selection handler from staging
            // or prompting.
            _isChangingCommentary = true;
            var commentaryInfos = CommentaryInfo.FindAvailableCommentaries();
            cmbCommentaries.ItemsSource = commentaryInfos;
            _isChangingCommentary = false;

            // Without this setting, or with an empty collection, no books are offered and the
            // chapter and verse lists stay empty.
            if (SettingsBucket.DataBucket.ContainsKey("SelectedBibles"))
            {
                var bibles = SettingsBucket.DataBucket["SelectedBibles"] as Collection<BibleInfo>;
                if (bibles.Count > 0)
                {
                    _leadingBible = bibles[0];
                    cmbBook.ItemsSource = _leadingBible.BibleBooks;
                }
            }
        }

        private void cmbCommentaries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while the code itself resets the list, for example when SaveCurrentChanges
            // reloads it.
            if (_isChangingCommentary)
                return;
            SaveCurrentChangeToSaveLater();
            if (((_modifiedComments != null && _modifiedComments.Count > 0) ||
                 (_commentsToDelete != null && _commentsToDelete.Count > 0)) || _commentaryInfoChanged)
            {
                // The box offers only Yes and No; the new selection stands either way.
                switch (
                    MessageBox.Show(this, Properties.Resources.AskToSaveCurrentChanges,
                                    Properties.Resources.SaveChangesText, MessageBoxButton.YesNo,
                                    MessageBoxImage.Question, MessageBoxResult.Yes))
                {
                    case MessageBoxResult.Yes:
                        // The pending edits belong to the commentary that was just left, so they
                        // are saved to the removed item and not to the new selection. With nothing
                        // removed, the save call does nothing and the edits stay staged.
                        this.SaveCurrentChanges(e.RemovedItems.Count > 0 ? e.RemovedItems[0] as CommentaryInfo : null);
                        break;
                    case MessageBoxResult.No:
                        // No drops the staged comments, so neither commentary receives them.
                        _modifiedComments.Clear();
                        _commentsToDelete.Clear();
                        break;
                }
            }

            if (cmbCommentaries.SelectedItem != null)
            {
                // The new commentary's language is shown under the guard so that
                // cmbLanguages_SelectionChanged does not mark it as a change.
                _isChangingCommentary = true;
                tbComments.ItemsSource = null;
                cmbLanguages.SelectedValue = ((CommentaryInfo)cmbCommentaries.SelectedItem).Language;
                _isChangingCommentary = false;
                // Loads the chosen verse's comments from the new commentary, overlaid with
                // whatever is still staged.
                ReadNewComments();
            }
        }

        /// <summary>
        /// Writes the pending state into currentCommentary in order: info first, then deletions,
        /// then staged comments. It then clears both lists and the info flag. It does nothing when
        /// currentCommentary is null or nothing is pending.
        /// </summary>
        private void SaveCurrentChanges(CommentaryInfo currentCommentary)
        {
            if (currentCommentary != null)
            {
                if (((_commentsToDelete != null && _commentsToDelete.Count > 0) ||
                        (_modifiedComments != null && _modifiedComments.Count > 0)) || _commentaryInfoChanged)
                {
                    // The commentary info is saved whenever anything is pending. Saving it empties
                    // the list of commentaries, which must not count as the user's choice.
                    _isChangingCommentary = true;
                    var chosenCommentary = cmbCommentaries.SelectedItem as CommentaryInfo;
                    currentCommentary.SaveCommentaryInfo();
                    // The emptied list is read again, with the chosen commentary selected.
                    cmbCommentaries.ItemsSource = CommentaryInfo.FindAvailableCommentaries();
                    // The selection is matched by SourcePath because the reloaded list holds new
                    // objects; no match, or no earlier choice, leaves nothing selected.
                    cmbCommentaries.SelectedItem = CommentaryInfo.FindAvailableCommentaries()
                        .FirstOrDefault(c => chosenCommentary != null && c.SourcePath == chosenCommentary.SourcePath);
                    if (_commentsToDelete.Count > 0)
                    {
                        foreach (var commentToDelete in _commentsToDelete)
                        {
                            // Entries without an id are skipped.
                            if (commentToDelete != null && commentToDelete.CommentId != Guid.Empty)
                            {
                                currentCommentary.DeleteComment(commentToDelete.CommentId);
                            }
                        }
                        _commentsToDelete.Clear();
                    }

                    if (_modifiedComments.Count > 0)
                    {
                        // An added comment left empty is not saved.
                        foreach (var modifiedComment in _modifiedComments.Where(c => !string.IsNullOrEmpty(c.CommentText)))
                        {
                            currentCommentary.UpdateComment(modifiedComment);
                        }
                        _modifiedComments.Clear();
                    }
                    _isChangingCommentary = false;
                    _commentaryInfoChanged = false;
                }
            }
        }

        /// <summary>
        /// With no commentary selected nothing is saved, and the close prompt still sees the staged
        /// comments.
        /// </summary>
        private void _btnOK_Click(object sender, RoutedEventArgs e)
        {
            SaveCurrentChangeToSaveLater();
            if (cmbCommentaries.SelectedItem != null)
            {
                var currentCommentary = cmbCommentaries.SelectedItem as CommentaryInfo;
                this.SaveCurrentChanges(currentCommentary);
            }
            // Saved, so closing has nothing to ask.
            tbComments.ItemsSource = null;
            this.Close();
        }

        /// <summary>
        /// Nothing is saved here. The Closing handler stages again and asks whether to save, and
        /// staging twice adds nothing because each comment replaces its own entry.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.SaveCurrentChangeToSaveLater();
            this.Close();
        }

        private void cmbBook_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new book invalidates the chapter and verse choices, so both lists are emptied and
            // disabled until they are filled again.
            cmbChapter.IsEnabled = false;
            cmbChapter.ItemsSource = null;
            cmbVerse.IsEnabled = false;
            cmbVerse.ItemsSource = null;
            if (cmbBook.SelectedItem != null)
            {
                var chapterList = new Collection<string>();
                var currentBook = cmbBook.SelectedItem as BibleBook;
                if (currentBook != null)
                {
                    // Chapter labels use the leading Bible's chapter name and count from 1; with
                    // ChapterCount 3 they end in 1, 2 and 3. A chapter's list index plus one is
                    // its number.
                    for (int i = 0; i < currentBook.ChapterCount; i++)
                    {
                        chapterList.Add(string.Format("{0} {1}", _leadingBible.ChapterName, i + 1));
                    }
                }

                cmbChapter.ItemsSource = chapterList;
                cmbChapter.IsEnabled = true;
            }

        }

        private void cmbChapter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmbVerse.ItemsSource = null;
            cmbVerse.IsEnabled = false;
            if (cmbChapter.SelectedItem != null)
            {
                var currentBook = cmbBook.SelectedItem as BibleBook;
                // SelectedIndex is zero-based, so index 0 reads chapter 1. The verse list is
                // enabled only when verses come back.
                Collection<VerseText> verses = currentBook.ReadChapterVerses(cmbChapter.SelectedIndex + 1);
                if (verses != null)
                {
                    cmbVerse.ItemsSource = verses;
                    cmbVerse.IsEnabled = true;
                }

            }
        }

        private void cmbVerse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Staging must come before the reload. ReadNewComments replaces the shown list, so
            // staging afterwards would pick up the new verse's comments instead of the edited
            // ones.
            SaveCurrentChangeToSaveLater();
            ReadNewComments();
        }

        private void DeleteComment_Click(object sender, RoutedEventArgs e)
        {
            if (tbComments.SelectedItem != null)
            {
                // The comment moves from the staged list to the deletion list, so the next save
                // deletes it and does not write it back.
                _commentsToDelete.Add(tbComments.SelectedItem as Comment);
                _modifiedComments.Remove(tbComments.SelectedItem as Comment);
                var workList = tbComments.ItemsSource as Collection<Comment>;
                workList.Remove(tbComments.SelectedItem as Comment);
                // Resetting ItemsSource to null and back makes the list show the change, as a
                // plain Collection raises no change notice.
                tbComments.ItemsSource = null;
                tbComments.ItemsSource = workList;
                SetStateOfCommentButtons(workList);
            }
        }

        private void cmbLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var currentCommentary = cmbCommentaries.SelectedItem as CommentaryInfo;
            // Ignored while the code sets the language for a newly chosen commentary, or when no
            // commentary is selected.
            if (_isChangingCommentary || currentCommentary == null || cmbLanguages.SelectedValue == null)
                return;
            // The language is written into the selected CommentaryInfo object at once; it is
            // stored with the next SaveCurrentChanges.
            currentCommentary.Language = (string)cmbLanguages.SelectedValue;
            _commentaryInfoChanged = true;
        }

        /// <summary>
        /// Adds an empty comment on the chosen verse and shows it for editing. It has its id
        /// already, so that it is kept apart from the other new comments until it is saved.
        /// </summary>
        private void AddComment_Click(object sender, RoutedEventArgs e)
        {
            var workList = tbComments.ItemsSource as Collection<Comment>;
            var verse = cmbVerse.SelectedItem as VerseText;
            // Needs a shown comment list and a chosen verse; before a verse is picked, nothing
            // happens.
            if (workList != null && verse != null)
            {
                workList.Add(new Comment
                                 {
                                     CommentId = Guid.NewGuid(),
                                     CommentText = string.Empty,
                                     Location = new VerseRangeCollection {new VerseRange(verse.Location)}
                                 });
                tbComments.ItemsSource = null;
                tbComments.ItemsSource = workList;
                // Selecting the last item puts the new comment forward for editing. It is staged
                // only by the next SaveCurrentChangeToSaveLater.
                tbComments.SelectedIndex = workList.Count - 1;
                SetStateOfCommentButtons(workList);
            }
        }

        /// <summary>
        /// Stages every comment in the shown list, edited or not, so a later save rewrites all
        /// comments the user has seen. Each comment replaces any staged entry with the same id;
        /// staging a list with ids A and B twice still leaves two entries. Staging is skipped under
        /// the guard.
        /// </summary>
        private void SaveCurrentChangeToSaveLater()
        {
            if (_isChangingCommentary)
                return;
            if (tbComments.ItemsSource != null)
            {
                var currentComments = tbComments.ItemsSource as Collection<Comment>;
                foreach (var singleComment in currentComments)
                {
                    var sameComment = _modifiedComments.FirstOrDefault(c => c.CommentId == singleComment.CommentId);
                    if (sameComment != null)
                    {
                        _modifiedComments.Remove(sameComment);
                    }
                    _modifiedComments.Add(singleComment);
                }
            }
        }

        /// <summary>
        /// Shows the comments of the chosen verse in the chosen commentary; if either is missing,
        /// the list is left empty.
        /// </summary>
        private void ReadNewComments()
        {
            tbComments.ItemsSource = null;
            if (cmbVerse.SelectedItem != null && cmbCommentaries.SelectedItem != null)
            {
                // The lookup uses a range of just the chosen verse.
                var leadingVerse = new VerseRange(((VerseText)cmbVerse.SelectedItem).Location);
                var currentCommentary = cmbCommentaries.SelectedItem as CommentaryInfo;
                var newComments = currentCommentary.GetCommentFor(leadingVerse);
                for (int i = 0; i < newComments.Count; i++)
                {
                    // Pending edits take the place of the freshly loaded copies. Deleted comments
                    // are left out.
                    var modifiedComment = _modifiedComments.FirstOrDefault(c => c.CommentId == newComments[i].CommentId);
                    var deletedComment = _commentsToDelete.FirstOrDefault(c => c.CommentId == newComments[i].CommentId);
                    if (deletedComment != null)
                    {
                        newComments.RemoveAt(i);
                        // Stepping i back keeps the next comment from being skipped. With A, B and
                        // C and B deleted, B is removed at index 1, i returns to 0, and the loop
                        // then checks C at index 1.
                        i--;
                    }
                    else if (modifiedComment != null)
                    {
                        newComments.RemoveAt(i);
                        // The staged object takes the loaded one's place at the same index,
                        // keeping the list order.
                        newComments.Insert(i, modifiedComment);
                    }
                }

                tbComments.ItemsSource = newComments;
                SetStateOfCommentButtons(newComments);
                // The first comment is selected when there is one.
                if (newComments.Count > 0)
                {
                    tbComments.SelectedIndex = 0;
                }

            }

        }

        /// <summary>
        /// Delete is enabled only when the list has comments; a null list counts as empty.
        /// </summary>
        private void SetStateOfCommentButtons(Collection<Comment> comments)
        {
            btnDeleteComment.IsEnabled = comments != null && comments.Count > 0;
        }

        /// <summary>
        /// Any key event routed here marks the commentary info as changed, whether or not the key
        /// altered a value.
        /// </summary>
        private void CommentaryInfoChanged(object sender, System.Windows.Input.KeyEventArgs e)
        {
            _commentaryInfoChanged = true;
        }
    }
}
