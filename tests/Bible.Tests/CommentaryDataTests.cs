/*
 * Checks commentaries stored as .cm files: saving their details, and adding, updating and deleting
 * comments. It also covers finding the comments that cover a verse, replacing all comments at
 * once, the change events raised, and the removal of unreadable files when listing. Each test
 * saves a commentary under its own Test code and deletes it in finally. Reads go through either
 * the saved object or a fresh FindAvailableCommentaries listing, so results are shown to come from
 * the file. The Commentary collection stops these tests and the tools tests from running in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Bible.Common.Resource;
using Source.BibleData;
using Source.CommentaryData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// Reading comments sends a timing message; these tests run apart so that they do not reach
    /// the messenger tests' listeners.
    /// </summary>
    [CollectionDefinition("Commentary", DisableParallelization = true)]
    public class CommentaryCollection
    {
    }

    /// <summary>
    /// Commentaries: saved, listed, their comments written, read for a place and deleted, on .cm
    /// files made here.
    /// </summary>
    [Collection("Commentary")]
    public class CommentaryDataTests
    {
        private static VerseRange Verse(int book, int chapter, int? verse)
        {
            return new VerseRange(new VerseNumber(book, chapter, verse));
        }

        private static Comment AddComment(CommentaryInfo commentary, string text)
        {
            // Every comment made here covers 43:3:16 through 43:3:18.
            Comment comment = new Comment
            {
                CommentText = text,
                CommentTitle = "John 3:16-18",
                Location = new VerseRangeCollection { new VerseRange(new VerseNumber(43, 3, 16), new VerseNumber(43, 3, 18)) }
            };
            commentary.AddComment(comment);
            return comment;
        }

        [Fact]
        public void CommentsAreSavedReadForTheirPlaceAndDeleted()
        {
            // Saved before any listing of the commentaries.
            CommentaryInfo commentary = new CommentaryInfo { Title = "Test commentary", Code = "TestCommentary", Language = "en" };
            // The file is written before any comment is added to it.
            commentary.SaveCommentaryInfo();
            try
            {
                Comment comment = AddComment(commentary, "God so loved the world");
                Assert.NotEqual(Guid.Empty, comment.CommentId);

                CommentaryInfo listed = CommentaryInfo.FindAvailableCommentaries().Single(c => c.Code == "TestCommentary");
                // Verse 17 lies inside 16-18, so the comment is found.
                Comment read = Assert.Single(listed.GetCommentFor(Verse(43, 3, 17)));
                Assert.Equal(comment.CommentId, read.CommentId);
                Assert.Equal("God so loved the world", read.CommentText);
                Assert.Equal("John 3:16-18", read.CommentTitle);
                Assert.Single(listed.GetCommentFor(Verse(43, 3, null)));
                // Verse 20 is past the range, and 4:17 is in another chapter; neither matches.
                Assert.Empty(listed.GetCommentFor(Verse(43, 3, 20)));
                Assert.Empty(listed.GetCommentFor(Verse(43, 4, 17)));

                read.CommentText = "Changed";
                listed.UpdateComment(read);
                Assert.Equal("Changed", Assert.Single(listed.GetCommentFor(Verse(43, 3, 16))).CommentText);

                // The comment is deleted by its id alone.
                listed.DeleteComment(comment.CommentId);
                Assert.Empty(listed.GetCommentFor(Verse(43, 3, 17)));
            }
            finally
            {
                CommentaryInfo.DeleteSourceFile(commentary.SourcePath);
            }
            Assert.False(File.Exists(commentary.SourcePath));
        }

        [Fact]
        public void ANewCommentaryReplacesTheOneOfTheSameCodeAndListenersAreTold()
        {
            List<ResourceChangeType> raised = new List<ResourceChangeType>();
            // Records the change types in the order they are raised.
            AvailableResourcesChangedEventHandler handler = e => raised.Add(e.ChangeType);
            // The event is static, so the handler is removed in finally. Otherwise later tests
            // would keep adding to this list.
            CommentaryInfo.AvailableResourcesChanged += handler;
            try
            {
                CommentaryInfo first = new CommentaryInfo { Title = "Test commentary one", Code = "TestCommentaryTwice" };
                first.SaveCommentaryInfo();
                AddComment(first, "Old comment");

                CommentaryInfo second = new CommentaryInfo { Title = "Test commentary two", Code = "TestCommentaryTwice" };
                second.SaveCommentaryInfo();
                Assert.Equal(first.SourcePath, second.SourcePath);
                Assert.Empty(second.GetCommentFor(Verse(43, 3, 17)));
                Assert.Equal("Test commentary two", CommentaryInfo.FindAvailableCommentaries().Single(c => c.Code == "TestCommentaryTwice").Title);

                // Deleted by its file name.
                CommentaryInfo.DeleteSourceFile("TestCommentaryTwice.cm");
                Assert.False(File.Exists(second.SourcePath));
                Assert.DoesNotContain(CommentaryInfo.FindAvailableCommentaries(), c => c.Code == "TestCommentaryTwice");
            }
            finally
            {
                CommentaryInfo.AvailableResourcesChanged -= handler;
            }
            // Saving over an existing code still raises New, so two saves and a delete give New,
            // New, Deleted.
            Assert.Equal(new[] { ResourceChangeType.New, ResourceChangeType.New, ResourceChangeType.Deleted }, raised);
        }

        [Fact]
        public void AllCommentsAreReplacedOnlyByValidOnesAndACommentOfTwoPlacesIsReadOnce()
        {
            CommentaryInfo commentary = new CommentaryInfo { Title = "Test commentary places", Code = "TestCommentaryPlaces" };
            commentary.SaveCommentaryInfo();
            try
            {
                // One comment with two separate places (verses 1 and 5), and one in between (verse
                // 3).
                commentary.AddNewCommentaryEntries(new Collection<Comment>
                {
                    new Comment { CommentText = "Two places", Location = new VerseRangeCollection { Verse(43, 3, 1), Verse(43, 3, 5) } },
                    new Comment { CommentText = "Between", Location = new VerseRangeCollection { Verse(43, 3, 3) } }
                });
                // The chapter query returns the two-place comment only once, with "Two places"
                // ahead of "Between".
                Assert.Equal(new[] { "Two places", "Between" }, commentary.GetCommentFor(Verse(43, 3, null)).Select(c => c.CommentText));

                // A comment without text is refused before the comments in the file are replaced.
                Assert.Throws<ArgumentException>(() => commentary.AddNewCommentaryEntries(new Collection<Comment>
                {
                    new Comment { CommentText = "New", Location = new VerseRangeCollection { Verse(43, 3, 7) } },
                    new Comment { Location = new VerseRangeCollection { Verse(43, 3, 8) } }
                }));
                // The refused call left the earlier comments as they were, and the valid "New"
                // comment was not saved either.
                Assert.Equal(new[] { "Two places", "Between" }, commentary.GetCommentFor(Verse(43, 3, null)).Select(c => c.CommentText));
            }
            finally
            {
                CommentaryInfo.DeleteSourceFile(commentary.SourcePath);
            }
        }

        [Fact]
        public void AFileThatIsNoDatabaseIsDeletedWhenTheCommentariesAreListed()
        {
            // The broken file goes straight into the Comm folder under the application root, where
            // the listing looks.
            string broken = Path.Combine(Bible.Common.CommonFunctions.GetApplicationRootFolder(), "Comm", "TestCommentaryNoDatabase.cm");
            Directory.CreateDirectory(Path.GetDirectoryName(broken));
            File.WriteAllText(broken, "This file is not a database.");
            CommentaryInfo commentary = new CommentaryInfo { Title = "Test intact commentary", Code = "TestCommentaryIntact" };
            // An intact commentary is saved so that the listing has a valid file to return.
            commentary.SaveCommentaryInfo();
            try
            {
                Assert.Contains(CommentaryInfo.FindAvailableCommentaries(), c => c.Code == "TestCommentaryIntact");
                // Listing the commentaries deleted the unreadable file as a side effect.
                Assert.False(File.Exists(broken));
            }
            finally
            {
                CommentaryInfo.DeleteSourceFile(commentary.SourcePath);
                // File.Delete does not throw when the file is already gone.
                File.Delete(broken);
            }
        }
    }
}
