namespace Component.UserComments.DockPanels
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Bible.Controls;
    using Bible.Common.Actions;
    using Source.BibleData;
    using Data;

    /// <summary>
    /// This is our plugin's content view.This is what is shown when the user tells it it is to be "showing".
    /// </summary>
    public partial class UserCommentsPanel : UserControl
    {
        private Brush defaultBrush;

        /// <summary>
        /// This holds the document currently shown. SaveCurrentComment stores the editor text under
        /// it before a new document replaces it.
        /// </summary>
        public object DocumentToShowCommentFor { get; set;}

        public BibleRichTextBox CommentWindow { get { return rtfComment; } }

        /// <summary>
        /// Constructor for <see cref="UserCommentsPanel"/> class.
        /// </summary>
        public UserCommentsPanel()
        {
            InitializeComponent();
            DisableCommentWindow();
        }

        private void DisableCommentWindow()
        {
            // The brush of the enabled editor is what EnableCommentWindow restores, so a second
            // disable in a row keeps it.
            if (rtfComment.IsEnabled) {
                defaultBrush = rtfComment.Background;
            }
            rtfComment.Background = Brushes.Silver;
            rtfComment.IsEnabled = false;
        }
        private void EnableCommentWindow()
        {
            rtfComment.Background = defaultBrush;
            rtfComment.IsEnabled = true;
        }

        internal void ShowCommentFor(object document, DocumentType docType, string docName, bool isActive)
        {
            // Queued at Background priority on the panel's dispatcher. The update runs on the UI
            // thread after pending higher-priority work, not during this call.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                if (null == document) {
                    // A null document clears the label and disables the editor. The comment shown
                    // is stored and let go, so that selecting its document again reads it anew.
                    txtCommentLocation.Text = "";
                    SaveCurrentComment();
                    DocumentToShowCommentFor = null;
                    DisableCommentWindow();
                } else {
                    // Documents are compared by case-insensitive ToString. Reselecting the same
                    // document keeps the editor as it is. The save must run before the assignment,
                    // or the old text would be stored under the new location.
                    if ((null != document && null == DocumentToShowCommentFor) || !document.ToString().Equals(DocumentToShowCommentFor.ToString(), StringComparison.OrdinalIgnoreCase)) {
                        SaveCurrentComment();
                        DocumentToShowCommentFor = document;
                        try {
                            LoadCommentFor(document, docType, docName);
                        } catch (Bible.Data.Common.SourceReadingException) {
                            // A stored comment that cannot be read is not shown, and nothing is
                            // saved over it.
                            DocumentToShowCommentFor = null;
                            DisableCommentWindow();
                        }
                    }
                }
            }));
        }

        internal void SaveCurrentComment() {
            if (null != DocumentToShowCommentFor) {
                UserComment comment = new UserComment();
                comment.FormattedText = rtfComment.GetRtf();
                // An emptied editor still holds an empty paragraph; its text is then blank.
                comment.Text = rtfComment.GetText().Trim();
                if (DocumentToShowCommentFor is Source.BibleData.VerseNumber) {
                    comment.Type = CommentType.BibleComment;
                    Source.BibleData.VerseNumber docVerse = DocumentToShowCommentFor as Source.BibleData.VerseNumber;
                    // Bible comments are stored per chapter: the verse is reduced to book and
                    // chapter.
                    Source.BibleData.VerseNumber verseToSave = new Source.BibleData.VerseNumber(docVerse.Book, docVerse.Chapter);
                    comment.Location = verseToSave.ToString();
                } else {
                    comment.Type = CommentType.BookComment;
                    comment.Location = DocumentToShowCommentFor.ToString();
                }
                // Empty text removes any stored row for this location (see SaveUserComment).
                UserComment.SaveUserComment(comment);
            }
        }

        private void LoadCommentFor(object document, DocumentType docType, string docName) {
            rtfComment.IsEnabled = true;
            // Cleared first, so a document with no stored comment shows an empty editor.
            rtfComment.Document.Blocks.Clear();

            if (null != document) {
                EnableCommentWindow();
                UserComment userComment = null;
                //Ask the database for comments of the document
                txtCommentLocation.Text = docName;
                //Need to look up comments for the document from the database.
                // A verse is looked up as SaveCurrentComment stores it, whatever type it came with.
                Source.BibleData.VerseNumber verseNumber = document as Source.BibleData.VerseNumber;
                if (null != verseNumber) {
                    //Is it a verse
                    if (verseNumber.IsVerse()) {
                        // The key is the first six characters of the verse string. It has to match
                        // the chapter key written by SaveCurrentComment, or saved chapter comments
                        // are not found.
                        userComment = UserComment.GetCommentFor(verseNumber.ToString().Substring(0, 6));
                    } else {
                        //Must be chapter
                        if (verseNumber.IsChapter()) {
                            userComment = UserComment.GetCommentFor(verseNumber.ToString());
                        } else {
                            //must be book ;-)
                            if (verseNumber.IsBook()) {
                                // Book selections leave the editor disabled. Only IsEnabled is
                                // reset, so the background keeps the enabled brush.
                                rtfComment.IsEnabled = false;
                            }
                        }
                    }
                } else {
                    //Must not be a bible document ;-)
                    userComment = UserComment.GetCommentFor(document.ToString());
                }
                //If user comment is not null we just need to make a paragraph and add the comment into the paragraph.
                if (null != userComment) {
                    rtfComment.SetRtf(userComment.FormattedText);
                }
            }
        }


    }
}
