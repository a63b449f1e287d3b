/*
 * Imports a commentary from an encoded text file. The text is decoded, and three header lines give
 * the title, code and language of a new commentary, which is saved at once. The body is then split
 * into entries, each entry into comments, and each comment's leading reference into verse ranges
 * before the comment is added. ProcessFile drives this; ImportTextFile groups lines and splits
 * comment texts, and ParseLocation turns the reference into locations and trims it from the text.
 * ImportStep subscribers get the header text and then progress in percent, and ImportFinished
 * reports the end or the error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bible.Common;
using Source.BibleData;
using Source.CommentaryData;

namespace Component.CommentaryTools.Import
{
    public class LegacyImportProcessor : IImportProcessor
    {
        /// <summary>
        /// Kept for ParseLocation, which checks the path to decide whether comment titles are split
        /// off.
        /// </summary>
        private string CurrentCommentaryFilePath { get; set; }

        #region Event Handling

        public event ImportFinishedEventHandler ImportFinished;
        public event ImportStepEventHandler ImportStep;

        #endregion

        #region Member Methods

        /// <summary>
        /// Each header value is taken from a line ending at the next CRLF by trimming the line and
        /// skipping a fixed 6, 7 or 9 leading characters. The commentary info is saved before any
        /// comment is imported and is not undone if a later step fails.
        /// </summary>
        public void ProcessFile(string filePath, bool grouppedNumbering)
        {
            try
            {
                CurrentCommentaryFilePath = filePath.Trim();

                var content = File.ReadAllText(CurrentCommentaryFilePath);
                content = DeCodeString(content);
                var lineBreakIndex = content.IndexOf("\r\n");
                var headerLine = content.Substring(0, lineBreakIndex + 2);
                var commentaryTitle = headerLine.Trim().Substring(6);

                content = content.Substring(lineBreakIndex + 2);
                lineBreakIndex = content.IndexOf("\r\n");
                headerLine = content.Substring(0, lineBreakIndex + 2);
                var code = headerLine.Trim().Substring(7);

                content = content.Substring(lineBreakIndex + 2);
                lineBreakIndex = content.IndexOf("\r\n");
                headerLine = content.Substring(0, lineBreakIndex + 2);
                var language = headerLine.Trim().Substring(9);

                var commentary = new CommentaryInfo {Title = commentaryTitle, Code = code, Language = language};
                commentary.SaveCommentaryInfo();


                content = content.Substring(lineBreakIndex + 2);

                if (ImportStep != null)
                {
                    // The first step carries the header values at 0 percent.
                    var firstStepInfoText = string.Format("{0}\r\n{1}\r\n{2}\r\n", commentaryTitle, code, language);
                    ImportStep(this, new ImportStepEventArgs(firstStepInfoText, 0.0, false));
                }

                ImportTextFile(commentary, content, grouppedNumbering);

                if (ImportFinished != null)
                {
                    // A null message with false marks success; the catch below passes the error
                    // text with true.
                    ImportFinished(this, new ImportFinishedEventArgs(null, false));
                }
            }
            catch (Exception e)
            {
                // With a subscriber, the error is only reported and not thrown; without one, it is
                // rethrown to the caller.
                if (ImportFinished != null)
                {
                    ImportFinished(this, new ImportFinishedEventArgs("Import failed, " + e.Message, true));
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces a fixed set of characters with digits, "=" and line breaks. The two-character
        /// pair is handled first, because the single replacement after it also rewrites the pair's
        /// first character and would leave the second one behind. Carriage returns are rewritten
        /// before the bell character becomes CRLF, so the line breaks added last stay intact.
        /// </summary>
        private string DeCodeString(string sStr)
        {
            var c = (char) 27;
            var dbyte = (char) 127;
            var sepa = string.Format("{0}{1}", c, dbyte);
            sStr = sStr.Replace(sepa, "00");
            sStr = sStr.Replace((char) 27, '0');
            sStr = sStr.Replace((char) 21, '9');
            sStr = sStr.Replace((char) 22, '8');
            sStr = sStr.Replace((char) 23, '7');
            sStr = sStr.Replace((char) 24, '6');
            sStr = sStr.Replace((char) 25, '5');
            sStr = sStr.Replace((char) 26, '4');

            sStr = sStr.Replace((char) 8, '3');
            sStr = sStr.Replace((char) 13, '2');
            sStr = sStr.Replace((char) 12, '1');

            sStr = sStr.Replace("§", "=");
            sStr = sStr.Replace("\a", "\r\n");

            return sStr;
        }

        /// <summary>
        /// Lines longer than 10 characters start an entry. Shorter lines are skipped, and this
        /// includes the lines already merged into an earlier entry.
        /// </summary>
        private void ImportTextFile(CommentaryInfo commentary, string source, bool grouppedNumbering)
        {
            // CR is dropped so that splitting on LF yields bare lines.
            source = source.Replace("\r", "");

            var lines = source.Split('\n');
            int iLineMax = lines.Length;

            for (int iLineCount = 0; iLineCount < iLineMax; iLineCount++)
            {
                if (lines[iLineCount].Length > 10)
                {
                    int iCount = 1;
                    // The last entry takes the lines up to the end of the file.
                    while (iLineCount + iCount < iLineMax && !(lines[iLineCount + iCount].IndexOf('=') == 9))
                    {
                        // Following lines are joined to the entry until a line with "=" at index
                        // 9, which starts the next entry. Joined lines are blanked so the outer
                        // loop passes over them.
                        lines[iLineCount] += lines[iLineCount + iCount];
                        lines[iLineCount + iCount] = "";
                        iCount++;
                    }

                    // The text before the first "=" is the entry's start location, passed to
                    // ParseLocation. The comment text is the part after it, up to any further "=".
                    var entryParts = lines[iLineCount].Split('=');

                    // The split is on the four literal characters backslash, r, backslash, n, not
                    // on line breaks.
                    var pieces = entryParts[1].Split(new[] {"\\r\\n"}, StringSplitOptions.RemoveEmptyEntries);

                    var commentTexts = new List<string>();
                    commentTexts.AddRange(pieces);
                    int x = 0;

                    // Pieces starting with 0 are dropped, and pieces not starting with a digit are
                    // joined to the piece before them with a blank line; the first piece is kept
                    // even without a digit. For example, "1 a", "b", "2 c" become "1 a", a blank
                    // line and "b" as one piece, followed by "2 c". After a removal, x is stepped
                    // back so the loop looks at the same index again.
                    while (x < commentTexts.Count)
                    {
                        if (commentTexts[x].StartsWith("0"))
                        {
                            commentTexts.RemoveAt(x);
                            x--;
                        }
                        else if (
                            !commentTexts[x].StartsWith("0") && !commentTexts[x].StartsWith("1") &&
                            !commentTexts[x].StartsWith("2") && !commentTexts[x].StartsWith("3") &&
                            !commentTexts[x].StartsWith("4") && !commentTexts[x].StartsWith("5") &&
                            !commentTexts[x].StartsWith("6") && !commentTexts[x].StartsWith("7") &&
                            !commentTexts[x].StartsWith("8") && !commentTexts[x].StartsWith("9") && x > 0
                            )
                        {
                            commentTexts[x - 1] = commentTexts[x - 1] + "\r\n\r\n" + commentTexts[x];
                            commentTexts.RemoveAt(x);
                            x--;
                        }
                        x++;
                    }

                    // Each remaining piece becomes its own comment, and all of them use the
                    // entry's start location as the base of their verse ranges.
                    foreach (var singleComment in commentTexts)
                    {
                        var comment = new Comment();
                        comment.CommentText = singleComment;
                        ParseLocation(entryParts[0], singleComment, comment, grouppedNumbering);
                        commentary.AddComment(comment);
                    }
                }

                // Progress is reported every 50 lines. It uses integer division, so it counts in
                // whole percent, for example 150 * 100 / 400 = 37.
                if (iLineCount%50 == 0)
                {
                    if (ImportStep != null)
                    {
                        ImportStep(this, new ImportStepEventArgs(null, iLineCount*100/iLineMax, false));
                    }
                    CommonFunctions.DoEvents();
                }
            }
        }

        /// <summary>
        /// Reads the reference before the first space or "(" in singleComment, turns it into verse
        /// ranges built on startLocation, and stores the text after the reference. Without such a
        /// reference, or with it at index 0, the comment gets just the start verse and its text
        /// stays unchanged.
        /// </summary>
        private void ParseLocation(string startLocation, string singleComment, Comment comment, bool grouppedNumbering)
        {
            var verseRangeCollection = new VerseRangeCollection();

            var iPosFirstSpace = singleComment.IndexOfAny(new[] {' ', '('});
            if (iPosFirstSpace <= 0)
            {
                verseRangeCollection.Add(new VerseRange(new VerseNumber(startLocation)));
                comment.Location = verseRangeCollection;
            }
            else
            {
                var sReference = singleComment.Substring(0, iPosFirstSpace);
                var sFragments = sReference.Split('-');

                if (sFragments.Length == 2)
                {
                    // This branch also splits on ':', so "-3:5" sets the end chapter to 3 and the
                    // end verse to 5; "-18,20" ends at verse 18 and adds verse 20.
                    var subfragments = sFragments[1].Split(new[] {',', ':', '.', ';'}, StringSplitOptions.RemoveEmptyEntries);
                    // The range starts and ends at the start location; the cases below only move
                    // its end or add verses.
                    verseRangeCollection.Add(new VerseRange(new VerseNumber(startLocation),
                                                            new VerseNumber(startLocation)));
                    switch (subfragments.Length)
                    {
                        case 0:

                            break;
                        case 1:
                            verseRangeCollection[verseRangeCollection.Count - 1].VerseTo.Verse = int.Parse(subfragments[0]);
                            break;
                        case 2 when sFragments[1].Contains(":"):
                            verseRangeCollection[verseRangeCollection.Count - 1].VerseTo.Chapter = int.Parse(subfragments[0]);
                            verseRangeCollection[verseRangeCollection.Count - 1].VerseTo.Verse = int.Parse(subfragments[1]);
                            break;
                        default:
                            verseRangeCollection[verseRangeCollection.Count - 1].VerseTo.Verse = int.Parse(subfragments[0]);
                            for (int i = 1; i < subfragments.Length; i++)
                            {
                                var v = new VerseNumber(startLocation);
                                v.Verse = int.Parse(subfragments[i]);
                                verseRangeCollection.Add(new VerseRange(v));
                            }
                            break;
                    }
                }
                else if (sFragments.Length == 1)
                {
                    // With grouped numbering, the numbers in the reference are ignored and only
                    // the start verse is used.
                    if (grouppedNumbering)
                    {
                        verseRangeCollection.Add(new VerseRange(new VerseNumber(startLocation)));
                    }
                    else
                    {
                        // Each number gives a one-verse range in the start chapter, so "3,5" gives
                        // verses 3 and 5.
                        var subfragments = sFragments[0].Split(new[] {',', '.', ';'},
                                                               StringSplitOptions.RemoveEmptyEntries);
                        foreach (var sBit in subfragments)
                        {
                            verseRangeCollection.Add(new VerseRange(new VerseNumber(startLocation)));
                            int iBit;
                            if (int.TryParse(sBit, out iBit))
                            {
                                verseRangeCollection[verseRangeCollection.Count - 1].VerseFrom.Verse = iBit;
                                verseRangeCollection[verseRangeCollection.Count - 1].VerseTo.Verse = iBit;
                            }
                            else
                            {
                                // A part that is not a number keeps the start verse, and the
                                // reference then stays in the comment text because the text is cut
                                // from index 0.
                                iPosFirstSpace = 0;
                            }
                        }
                    }
                }
                else
                {
                    // With three or more dash-separated parts, each later part ends the current
                    // range, and a part with two numbers also starts a new range at its second
                    // number. For "1-3,5-7" the parts are "1", "3,5" and "7", which give 1 to 3
                    // and 5 to 7 once the first start is set below.
                    verseRangeCollection.Add(new VerseRange(new VerseNumber(startLocation), new VerseNumber(startLocation)));
                    for (int x = 1; x < sFragments.Length; x++)
                    {
                        var subfragments = sFragments[x].Split(new[] {',', '.', ';'}, StringSplitOptions.RemoveEmptyEntries);
                        switch (subfragments.Length)
                        {
                            case 0:

                                break;
                            case 1:
                                verseRangeCollection[verseRangeCollection.Count - 1].VerseTo.Verse = int.Parse(subfragments[0]);
                                break;
                            case 2:
                                verseRangeCollection[verseRangeCollection.Count - 1].VerseTo.Verse = int.Parse(subfragments[0]);
                                verseRangeCollection.Add(new VerseRange(new VerseNumber(startLocation), new VerseNumber(startLocation)));
                                verseRangeCollection[verseRangeCollection.Count - 1].VerseFrom.Verse = int.Parse(subfragments[1]);
                                break;
                            default:
                                // More than two numbers end the range at the first number and add
                                // each further number as a single verse.
                                verseRangeCollection[verseRangeCollection.Count - 1].VerseTo.Verse = int.Parse(subfragments[0]);
                                for (int i = 1; i < subfragments.Length; i++)
                                {
                                    var v = new VerseNumber(startLocation);
                                    v.Verse = int.Parse(subfragments[i]);
                                    verseRangeCollection.Add(new VerseRange(v));
                                }

                                break;
                        }
                    }
                }
                // A range such as "5-7" starts at its first number.
                int iFrom;
                if (sFragments.Length > 1 && int.TryParse(sFragments[0], out iFrom))
                {
                    verseRangeCollection[0].VerseFrom.Verse = iFrom;
                }
                // The reference is cut off, and the rest, trimmed, becomes the comment text.
                singleComment = singleComment.Substring(iPosFirstSpace).Trim();
                comment.CommentText = singleComment;
                // For a path holding "7A" after its first character, the text before a spaced dash
                // within the first 200 characters becomes the title; a dash at index 0 splits
                // nothing. Adding 3 skips the dash and its two spaces.
                if (CurrentCommentaryFilePath.IndexOf("7A", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    int iPosDash = singleComment.IndexOf(" – ");
                    if (iPosDash == -1) iPosDash = singleComment.IndexOf(" - ");
                    if (iPosDash > 0 && iPosDash < 200)
                    {
                        comment.CommentText = singleComment.Substring(iPosDash+3).Trim();
                        comment.CommentTitle = singleComment.Substring(0, iPosDash).Trim();
                    }
                }
                comment.Location = verseRangeCollection;
            }
        }

        #endregion
    }
}
