/*
 * Drives three commentary tools end to end: the creator that turns Bible references in book
 * paragraphs into comments, the legacy text importer, and the editor's save sequence. Both tool
 * namespaces declare ImportFinishedEventArgs and IImportProcessor, so the Creator and Legacy
 * aliases pick the right one in each test. Every test builds its own inputs, runs the tool, lists
 * the commentaries again through FindCommentary, and deletes what it made in finally. The class
 * joins the Commentary collection so it never runs alongside CommentaryDataTests.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Component.BookCommentary.Creator.DockPanel;
using Component.CommentaryTools.Import;
using Creator = Component.BookCommentary.Creator.DockPanel;
using Legacy = Component.CommentaryTools.Import;
using Source.BibleData;
using Source.BookData;
using Source.CommentaryData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// Commentaries made from books (Component.BookCommentary.Creator), imported from a legacy file and
    /// edited (Component.CommentaryTools), read back
    /// through CommentaryInfo. They share the commentary and Bible folders, so they run apart.
    /// </summary>
    [Collection("Commentary")]
    public class CommentaryToolsTests
    {
        private static VerseRange Verse(int book, int chapter, int verse)
        {
            return new VerseRange(new VerseNumber(book, chapter, verse));
        }

        private static CommentaryInfo FindCommentary(string code)
        {
            // Single throws if the tool saved no commentary under the code.
            return CommentaryInfo.FindAvailableCommentaries().Single(c => c.Code == code);
        }

        [Fact]
        public void BookReferencesBecomeCommentsThatPointBackToTheirParagraph()
        {
            BibleInfo bible = new BibleInfo { Title = "Names", Code = "TCREATOR", Language = "en" };
            bible.BibleBooks.Add(new BibleBook { Code = new VerseNumber(43, null), ShortName = "Jn", FullName = "John" });
            bible.SaveBibleInformation();
            // A book is read back with its chapters, so it needs verses.
            bible.AddBibleVerses(new Collection<VerseText> { new VerseText(bible, new VerseNumber(43, 3, 16), "For God so loved the world") });
            BookInfo saved = new BookInfo { Title = "Sermons", Code = "TestCreatorBook", Language = "en" };
            saved.UpdateBookInfo();
            BookChapter chapter = new BookChapter { Title = "One" };
            saved.Chapters.Add(chapter);
            chapter.TextItems.Add(new ChapterText { Text = "Read it in 12 days.", Type = BookTextType.ParagraphText });
            // This one paragraph holds three references: "John 3:16", "4:2" with no book name, and
            // "Jn 5:1-3".
            chapter.TextItems.Add(new ChapterText { Text = "As written in John 3:16; 4:2 and in Jn 5:1-3.", Type = BookTextType.ParagraphText });
            chapter.SaveChapterInformation();
            CommentaryInfo commentary = null;
            try
            {
                Creator.ImportFinishedEventArgs finished = null;
                // The creator reports through its event like the importers; finished is set during
                // ProcessFile.
                Creator.IImportProcessor creator = new BookCommentaryCreator();
                creator.ImportFinished += (sender, e) => finished = e;
                BookInfo book = BookInfo.FindAvailableBooks().Single(b => b.Code == "TestCreatorBook");
                creator.ProcessFile(new Collection<BookInfo> { book }, "From sermons", "en");

                Assert.False(finished.IsError, finished.Message);
                // The commentary is looked up by the code the creator saves under, not by the
                // title passed in.
                commentary = FindCommentary("GBKCM");
                Assert.Equal("From sermons", commentary.Title);
                // Verse 5:3 is the end of the 5:1-3 range, so a hit there shows the whole range
                // was stored.
                foreach (VerseRange verse in new[] { Verse(43, 3, 16), Verse(43, 4, 2), Verse(43, 5, 3) })
                {
                    // The comment text is a book location, parsed back to find the source book and
                    // paragraph.
                    BookLocation location = new BookLocation(Assert.Single(commentary.GetCommentFor(verse)).CommentText);
                    Assert.Equal("TestCreatorBook", location.GetBookInfo().Code);
                    // All three references come from the second paragraph, so paragraph numbering
                    // starts at 1.
                    Assert.Equal(2, location.ParagraphNumber);
                }
                // Verse 3:17 is referenced nowhere, so it has no comment.
                Assert.Empty(commentary.GetCommentFor(Verse(43, 3, 17)));
            }
            finally
            {
                BookInfo.DeleteSourceFile(saved.SourcePath);
                BibleInfo.DeleteSourceFile(bible.SourcePath);
                // commentary stays null if the lookup failed, and then there is nothing to delete.
                if (commentary != null)
                {
                    CommentaryInfo.DeleteSourceFile(commentary.SourcePath);
                }
            }
        }

        [Fact]
        public void LegacyFileIsImportedWithRangesFromTheirFirstVerseAndItsLastEntry()
        {
            // Lines end with \a and '§' stands for '='; the pieces of an entry are parted by a
            // written "\r\n".
            string path = Path.Combine(Path.GetTempPath(), "legacy" + Environment.ProcessId + ".txt");
            // The header lines give the title, SYMBOL (the code) and language. In the verbatim
            // strings, "\r\n" is four literal characters splitting an entry into pieces, each led
            // by a verse or range.
            File.WriteAllText(path, "TITLE:Legacy notes\aSYMBOL:TestLegacy\aLANGUAGE:en\a" +
                                    @"043003016§16 For God so loved\r\n17-18 Sent to save" + "\a" +
                                    "043004002§2 Not he but his disciples" + @"\r\n5-6,9 Near Sychar");
            CommentaryInfo commentary = null;
            try
            {
                Legacy.ImportFinishedEventArgs finished = null;
                Legacy.IImportProcessor importer = new LegacyImportProcessor();
                importer.ImportFinished += (sender, e) => finished = e;
                importer.ProcessFile(path, false);

                Assert.False(finished.IsError, finished.Message);
                commentary = FindCommentary("TestLegacy");
                Assert.Equal("Legacy notes", commentary.Title);
                Assert.Equal("en", commentary.Language);
                // The leading verse number "16 " is stripped from the stored text.
                Assert.Equal("For God so loved", Assert.Single(commentary.GetCommentFor(Verse(43, 3, 16))).CommentText);
                Comment range = Assert.Single(commentary.GetCommentFor(Verse(43, 3, 18)));
                Assert.Equal("Sent to save", range.CommentText);
                Assert.Equal("043003017-043003018", range.Location.ToString());
                // This entry is last and has no closing \a, yet it is still imported.
                Assert.Equal("Not he but his disciples", Assert.Single(commentary.GetCommentFor(Verse(43, 4, 2))).CommentText);
                // A comma after a range adds a verse of the same chapter.
                Assert.Equal("043004005-043004006;043004009", Assert.Single(commentary.GetCommentFor(Verse(43, 4, 9))).Location.ToString());
            }
            finally
            {
                File.Delete(path);
                if (commentary != null)
                {
                    CommentaryInfo.DeleteSourceFile(commentary.SourcePath);
                }
            }
        }

        /// <summary>
        /// What the editor's OK saves: the commentary's title and language, its deletions, and
        /// every comment shown, an added one carrying its new id already.
        /// </summary>
        [Fact]
        public void EditedCommentaryIsListedWithItsChangesWhenReadAgain()
        {
            // "Kept" covers verses 16 and 18, "Deleted" only 16; both are written to the file
            // before the editor's copy is listed.
            CommentaryInfo created = new CommentaryInfo { Title = "Before", Code = "TestEdited", Language = "en" };
            created.SaveCommentaryInfo();
            try
            {
                Comment kept = new Comment { CommentText = "Kept", Location = new VerseRangeCollection { Verse(43, 3, 16), Verse(43, 3, 18) } };
                Comment deleted = new Comment { CommentText = "Deleted", Location = new VerseRangeCollection { Verse(43, 3, 16) } };
                created.AddComment(kept);
                created.AddComment(deleted);

                CommentaryInfo edited = FindCommentary("TestEdited");
                edited.Title = "After";
                edited.Language = "de";
                edited.SaveCommentaryInfo();
                edited.DeleteComment(deleted.CommentId);
                // After the deletion only "Kept" covers verse 16, so Single picks it.
                Comment changed = edited.GetCommentFor(Verse(43, 3, 16)).Single();
                changed.CommentText = "Changed";
                edited.UpdateComment(changed);
                Comment added = new Comment { CommentId = Guid.NewGuid(), CommentText = "Added", Location = new VerseRangeCollection { Verse(43, 3, 16) } };
                edited.UpdateComment(added);

                CommentaryInfo reread = FindCommentary("TestEdited");
                Assert.Equal("After", reread.Title);
                Assert.Equal("de", reread.Language);
                // The order of comments at one verse is not checked, so both lists are sorted
                // first.
                Assert.Equal(new[] { "Added", "Changed" }, reread.GetCommentFor(Verse(43, 3, 16)).Select(c => c.CommentText).OrderBy(t => t));
                // A comment shown at one of its places is saved with all of them.
                Assert.Equal("Changed", Assert.Single(reread.GetCommentFor(Verse(43, 3, 18))).CommentText);
            }
            finally
            {
                CommentaryInfo.DeleteSourceFile(created.SourcePath);
            }
        }
    }
}
