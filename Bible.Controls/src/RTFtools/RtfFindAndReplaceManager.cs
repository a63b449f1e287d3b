#region

using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Documents;

#endregion

namespace Bible.Controls.RTFtools
{
    /// <summary>
    /// Finds the matches of a regular expression in a flow document one after another. A match
    /// may span several runs of one paragraph, not several paragraphs (nor table cells). The
    /// position is kept as a text pointer, so the caller may format each match before it asks for
    /// the next one.
    /// </summary>
    public class RtfFindAndReplaceManager
    {
        #region Private fields

        private readonly FlowDocument _document;

        /// <summary>
        /// Where the next search starts: the end of the last match.
        /// </summary>
        private TextPointer _position;

        #endregion

        public RtfFindAndReplaceManager(FlowDocument document)
        {
            _document = document;
            _position = document.ContentStart;
        }

        /// <summary>
        /// The next non-empty match after the previous one; null when none is left.
        /// </summary>
        public TextRange FindNext(Regex regex)
        {
            TextPointer start = _position;
            while (start != null)
            {
                Paragraph paragraph = start.Paragraph;
                if (paragraph == null)
                {
                    start = start.GetNextInsertionPosition(LogicalDirection.Forward);
                    continue;
                }

                TextRange found = FindInParagraph(regex, start, paragraph.ContentEnd);
                if (found != null)
                {
                    _position = found.End;
                    return found;
                }

                start = paragraph.ContentEnd.GetNextInsertionPosition(LogicalDirection.Forward);
            }

            _position = _document.ContentEnd;
            return null;
        }

        #region Private methods

        /// <summary>
        /// The first non-empty match in the text between the two pointers of one paragraph.
        /// </summary>
        private static TextRange FindInParagraph(Regex regex, TextPointer start, TextPointer end)
        {
            // The paragraph's text, with the offset in it and the pointer where each run starts.
            StringBuilder text = new StringBuilder();
            List<int> runOffsets = new List<int>();
            List<TextPointer> runStarts = new List<TextPointer>();
            for (TextPointer pointer = start; pointer != null && pointer.CompareTo(end) < 0; pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    runOffsets.Add(text.Length);
                    runStarts.Add(pointer);
                    text.Append(pointer.GetTextInRun(LogicalDirection.Forward));
                }
            }

            for (Match match = regex.Match(text.ToString()); match.Success; match = match.NextMatch())
            {
                if (match.Length > 0)
                {
                    return new TextRange(GetPointer(runOffsets, runStarts, match.Index, false),
                        GetPointer(runOffsets, runStarts, match.Index + match.Length, true));
                }
            }

            return null;
        }

        /// <summary>
        /// The pointer at a text offset: in the run that holds it, or for the end of a match, in
        /// the run that ends there.
        /// </summary>
        private static TextPointer GetPointer(List<int> runOffsets, List<TextPointer> runStarts, int offset, bool isEnd)
        {
            int run = runOffsets.Count - 1;
            while (run > 0 && (runOffsets[run] > offset || (isEnd && runOffsets[run] == offset)))
            {
                run--;
            }

            return runStarts[run].GetPositionAtOffset(offset - runOffsets[run]);
        }

        #endregion
    }
}
