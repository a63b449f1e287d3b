#region

using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Bible.Common.Actions;
using Bible.Controls.RTFtools;
using Bible.Controls.RtfFormat;
using Source.BibleData;

#endregion

namespace Bible.Controls
{
    /// <summary>
    /// The rich-text box of the views and editors. It is editable unless a view makes it
    /// read-only, its links work either way, it has its own Cut, Copy and Paste menu, and it reads
    /// and writes its document as RTF.
    /// </summary>
    public class BibleRichTextBox : RichTextBox
    {
        #region Private fields

        private const string CALLER_NAME = "BibleRichTextBox";

        /// <summary>
        /// Strong's numbers as Bible texts write them: G for Greek, H for Hebrew, then the number.
        /// </summary>
        private static readonly Regex _strongsNumberRegEx = new Regex(@"\b[GH]\d{1,5}\b", RegexOptions.Compiled);

        /// <summary>
        /// A book name (with an optional leading number) followed by chapter:verse and an optional
        /// end of range, such as "John 3:16", "1 Kor. 13:4-7" or "Gen 1:1-2:3".
        /// </summary>
        private static readonly Regex _bibleReferenceRegEx = new Regex(@"(\b[1-4]\.?\s?)?\b\p{Lu}\p{Ll}+\.?\s\d{1,3}[:.]\d{1,3}(\s?[-–]\s?\d{1,3}([:.]\d{1,3})?)?", RegexOptions.Compiled);

        #endregion

        public BibleRichTextBox()
        {
            Document = new EnabledFlowDocument();
            IsDocumentEnabled = true;
            FileName = string.Empty;

            // Each box has its own menu of exactly these three items; the views trim back to them
            // before they add the commands of other parts.
            ContextMenu = new ContextMenu();
            ContextMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Cut });
            ContextMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Copy });
            ContextMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Paste });
        }

        /// <summary>
        /// The file the content was saved to or loaded from; empty when there is none.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The whole document as RTF.
        /// </summary>
        public string GetRtf()
        {
            return RtfText.GetRtf(Document);
        }

        /// <summary>
        /// Replaces the document by the RTF text; an empty text clears it.
        /// </summary>
        public void SetRtf(string rtf)
        {
            RtfText.SetRtf(Document, rtf);
        }

        /// <summary>
        /// The document as plain text.
        /// </summary>
        public string GetText()
        {
            return new TextRange(Document.ContentStart, Document.ContentEnd).Text;
        }

        /// <summary>
        /// Turns the Strong's numbers of the finished document into links that open the number.
        /// </summary>
        public void ApplyStrongsNumbersReferenceLinks()
        {
            ApplyLinks(_strongsNumberRegEx, text => new OpenDocumentEventArgs(text, CALLER_NAME, DocumentType.StrongsNumber, text, null));
        }

        /// <summary>
        /// Turns the Bible references of the finished document that name a known book into links
        /// that open the place in the Bible view.
        /// </summary>
        public void ApplyBibleReferenceLinks()
        {
            ApplyLinks(_bibleReferenceRegEx, text =>
            {
                VerseRangeCollection ranges = BibleInfo.ParseTypedVerseText(text);
                if (ranges == null || ranges.Count == 0)
                {
                    return null;
                }

                return new OpenBibleDocumentEventArgs(ranges[0].VerseFrom, CALLER_NAME, DocumentType.Bible, text, null, null, ranges);
            });
        }

        #region Private methods

        private delegate OpenDocumentEventArgs CreateOpenRequest(string text);

        /// <summary>
        /// Wraps each match that gives an open request into a link that sends it.
        /// </summary>
        private void ApplyLinks(Regex regex, CreateOpenRequest createOpenRequest)
        {
            RtfFindAndReplaceManager finder = new RtfFindAndReplaceManager(Document);
            for (TextRange match = finder.FindNext(regex); match != null; match = finder.FindNext(regex))
            {
                OpenDocumentEventArgs openRequest = createOpenRequest(match.Text);
                if (openRequest == null)
                {
                    continue;
                }

                Hyperlink link = new Hyperlink(match.Start, match.End) { Cursor = Cursors.Hand };
                link.Click += (sender, e) => MessengerOpenDocument.Open(this, openRequest);
            }
        }

        #endregion
    }
}
