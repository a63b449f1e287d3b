/*
 * Builds a commentary by scanning each text item of each selected book for Bible references. It
 * adds one comment per parsed reference, whose text is the location of the passage where that
 * reference was found. A commentary record is created and saved first, then books, chapters and
 * text items are walked in order. ImportStep is raised once per chapter with a percentage, and
 * ImportFinished once at the end or on failure. Matches come from one of two regexes, picked by
 * the book's language. Bare numbers are attached to the book name of a preceding close match, and
 * each candidate is finally parsed by BibleInfo.ParseTypedVerseText.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Source.BibleData;
using Source.BookData;
using Source.CommentaryData;
using System.Text.RegularExpressions;

namespace Component.BookCommentary.Creator.DockPanel
{
    /// <summary>
    /// Creates a commentary from the Bible references found in the selected books
    /// </summary>
    public class BookCommentaryCreator : IImportProcessor
    {
        #region IImportProcessor Members

        /// <summary>
        /// ImportFinished event raised on finishing the import process
        /// </summary>
        public event ImportFinishedEventHandler ImportFinished;

        /// <summary>
        /// Raised once per chapter, before that chapter's text items are scanned.
        /// </summary>
        public event ImportStepEventHandler ImportStep;

        #endregion


        /// <summary>
        /// Creates the commentary on selected books
        /// </summary>
        /// <param name="selectedBooks"></param>
        /// <param name="comentaryTitle"></param>
        /// <param name="language"></param>
        public void ProcessFile(Collection<BookInfo> selectedBooks, string comentaryTitle, string language)
        {
            try 
            {
                CommentaryInfo commentary = new CommentaryInfo();
                commentary.Title = comentaryTitle;
                // Every commentary created here gets this same fixed code; only title and language
                // come from the caller.
                commentary.Code = "GBKCM";
                commentary.Language = language;
                // Saved before any comment is added. If a later step throws, this record and the
                // comments added so far are not removed.
                commentary.SaveCommentaryInfo();

                // The extra 1 keeps the loop below 100 percent. Example with 3 books: the chapters
                // report 25, then 50, then 75.
                double moduleCount = selectedBooks.Count + 1;
                double currentModuleCount = 0;

                // work on bible text books
                foreach (BookInfo bookInfo in selectedBooks)
                {
                    // Incremented once per book before its chapters, so every chapter of one book
                    // reports the same percentage.
                    currentModuleCount++;
                    foreach (BookChapter bookChapter in bookInfo.Chapters)
                    {
                        if (ImportStep != null)
                            ImportStep(this, new ImportStepEventArgs(String.Format("{0}, {1}", bookInfo.Title, bookChapter.Title), currentModuleCount/moduleCount * 100, false));
                        foreach (ChapterText chapterText in bookChapter.TextItems)
                        {
                            MatchCollection matchCollection;
                            // Language is compared case-insensitively. "tr" selects the pattern
                            // with the extra lookahead; every other language uses the common one.
                            if (bookInfo.Language.Equals("tr", StringComparison.OrdinalIgnoreCase))
                            {
                                matchCollection = _bibleLocationSearchRegExTurkishVersion.Matches(chapterText.Text);
                            }
                            else
                            {
                                matchCollection = _bibleLocationSearchRegEx.Matches(chapterText.Text);
                            }
                            // Reset for each text item, so a bare number is never joined to a book
                            // name found in a different text item.
                            string lastMatchedValue = "";
                            int lastMatchedEndIndex = 0;
                            foreach (Match match in matchCollection)
                            {
                                if (match.Value.Contains("\r") || match.Value.Contains("\n"))
                                    continue;
                                string matchValue = match.Value;
                                if (matchValue.StartsWith(";"))
                                    matchValue = matchValue.Substring(1).Trim();
                                // A value made only of digits and separators, such as "4:2", is a
                                // reference with no book name.
                                MatchCollection numbersMatch = _justNumbersSelectionRegEx.Matches(matchValue);
                                if (numbersMatch.Count == 1 && numbersMatch[0].Length == matchValue.Length)
                                {
                                    // Joined only if it starts within 3 characters of the previous
                                    // kept match's end. Example "John 3:16; 4:2": the first match
                                    // ends at 9, "4:2" starts at 11, the gap 2 is under 3, so it
                                    // becomes "John 4:2". Bare numbers further away or with no
                                    // earlier book are skipped.
                                    if (match.Index - lastMatchedEndIndex < 3 && !String.IsNullOrEmpty(lastMatchedValue))
                                    {
                                        matchValue = lastMatchedValue + " " + matchValue;
                                    }
                                    else continue;
                                }
                                // Updated only for kept matches, so skipped bare numbers don't
                                // move the anchor. Because a joined value like "John 4:2" again
                                // trims to "John", a chain such as "John 3:16; 4:2; 5:1" keeps the
                                // book.
                                lastMatchedEndIndex = match.Index + match.Value.Length;
                                // The book part ("John" of "John 3:16") goes before the next
                                // bare numbers.
                                lastMatchedValue = matchValue.TrimEnd("0123456789:,-–. ".ToCharArray());
                                // A null or empty result means the text was not recognised as a
                                // verse reference, and no comment is added.
                                VerseRangeCollection verseRanges = BibleInfo.ParseTypedVerseText(matchValue);
                                if (verseRanges != null && verseRanges.Count > 0)
                                {
                                    Comment comment = new Comment();
                                    // The comment stores where the reference was found, as a
                                    // string, while Location holds the verses it points to.
                                    comment.CommentText = chapterText.ResourceLocation.ToString();
                                    comment.Location = verseRanges;
                                    commentary.AddComment(comment);
                                }
                            }
                        }

                    }
                }
                // Success is signalled with a null message and IsError false.
                if (ImportFinished != null)
                    ImportFinished(this, new ImportFinishedEventArgs(null, false));
            }
            catch (Exception ex)
            {
                // With a subscriber, the failure becomes an ImportFinished error event carrying
                // the exception message. The exception is rethrown only when nobody listens.
                if (ImportFinished != null)
                    ImportFinished(this, new ImportFinishedEventArgs("Import failed, " + ex.Message, true));
                else throw;

            }
        }
        /// <summary>
        /// An optional book name comes first: an optional prefix (one to three of the letters I/V,
        /// a capitalized word, or a digit 0–4), then a capitalized word, an optional dot and a
        /// space or tab. Then come a 1–3 digit number and any count of separator-plus-number pairs.
        /// The leading lookahead forbids a match starting at the listed words.
        /// </summary>
        private Regex _bibleLocationSearchRegExTurkishVersion = new Regex(@"(?!(Bakınız|Bkz)\.? ?)((((\b[IViv]{1,3}\b)|(\b\p{Lu}{1}[’'\p{Ll}]{1,}\b)|(\b[0-4]\b))[.]{0,1}[ \t]?)?\p{Lu}{1}[’'\p{Ll}]{1,}[.]{0,1}[ \t])?((\b[0-9]{1,3}\b)(\b[ ]?[.:,\-–]{1}[ ]?[0-9]{1,3}\b){0,})",
                                                                      RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        /// <summary>
        /// Same pattern without the leading lookahead; used for every book whose language is not
        /// "tr".
        /// </summary>
        private static Regex _bibleLocationSearchRegEx = new Regex(@"((((\b[IViv]{1,3}\b)|(\b\p{Lu}{1}[’'\p{Ll}]{1,}\b)|(\b[0-4]\b))[.]{0,1}[ \t]?)?\p{Lu}{1}[’'\p{Ll}]{1,}[.]{0,1}[ \t])?((\b[0-9]{1,3}\b)(\b[ ]?[.:,\-–]{1}[ ]?[0-9]{1,3}\b){0,})",
                                                                      RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        /// <summary>
        /// Anchored at both ends, so it matches only when the whole value is digits and the
        /// separators ":,-–." plus spaces.
        /// </summary>
        private static Regex _justNumbersSelectionRegEx = new Regex(@"^[0-9:,\-–. ]+$", RegexOptions.Compiled | RegexOptions.Singleline);
    }
}
