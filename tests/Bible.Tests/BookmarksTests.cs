/*
 * Exercises the bookmark store through the same calls the panel makes. Each test makes its own
 * group through CreateGroup, then adds, edits or removes groups and bookmarks. It then reloads the
 * whole group list through ReadGroup and checks what came back. Cleanup sits in finally blocks, so
 * a failed assertion still removes the group the test made. Fresh Guids in names and ids keep each
 * test's groups apart from anything else in the shared bookmarks file.
 */
using System;
using System.Linq;
using Component.Bookmarks.Data;
using Source.BibleData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// Bookmark groups and bookmarks in the user's bookmarks file, through the calls the panel
    /// makes; each test works on its own groups and removes them.
    /// </summary>
    public class BookmarksTests
    {
        private static BookmarkGroup ReadGroup(Guid groupId)
        {
            // Reloads every group from storage on each call and picks one by id. SingleOrDefault
            // returns null once the group is gone, which the removal checks rely on. It throws if
            // two groups share the id.
            return BookmarkGroup.GetBookmarkGroups().SingleOrDefault(g => g.GroupId == groupId);
        }

        private static BookmarkGroup CreateGroup()
        {
            BookmarkGroup group = new BookmarkGroup { Name = "Test group " + Guid.NewGuid() };
            group.CreateBookmarkGroup();
            return group;
        }

        [Fact]
        public void GroupsAndBookmarksAreAddedEditedRemovedAndReadBack()
        {
            BookmarkGroup group = CreateGroup();
            try
            {
                Assert.NotEqual(Guid.Empty, group.GroupId);
                group.Name = "Renamed " + group.GroupId;
                group.UpdateBookmarkGroup();

                // One bookmark of each type: the Text one carries Text and the BookLocation one
                // carries Location. The read-back checks that each keeps only its own field.
                Bookmark text = new Bookmark { Name = "Note", Type = BookmarkType.Text, Text = "Read it again" };
                group.CreateNewBookmark(text);
                Bookmark book = new Bookmark { Name = "Book place", Type = BookmarkType.BookLocation, Location = "BOOK|" + Guid.NewGuid() + "|3" };
                group.CreateNewBookmark(book);
                text.Name = "Changed note";
                text.Update();

                // A fresh read, so every value below comes from storage and not from the objects
                // already in memory.
                BookmarkGroup read = ReadGroup(group.GroupId);
                Assert.Equal("Renamed " + group.GroupId, read.Name);
                // ImageLocation was never set, so it is expected back as null.
                Assert.Null(read.ImageLocation);
                Assert.Equal(2, read.Children.Count);
                Bookmark readText = read.Children.Cast<Bookmark>().Single(b => b.BookmarkId == text.BookmarkId);
                Assert.Equal("Changed note", readText.Name);
                Assert.Equal(BookmarkType.Text, readText.Type);
                Assert.Equal("Read it again", readText.Text);
                Assert.Null(readText.Location);
                // Each child read back must point at the very group object it was loaded into, not
                // at a copy.
                Assert.Same(read, readText.Parent);
                Bookmark readBook = read.Children.Cast<Bookmark>().Single(b => b.BookmarkId == book.BookmarkId);
                Assert.Equal(book.Location, readBook.Location);
                Assert.Equal(BookmarkType.BookLocation, readBook.Type);

                readText.RemoveBookamrk();
                Assert.Single(read.Children);
                Assert.Equal(book.BookmarkId, ((Bookmark)Assert.Single(ReadGroup(group.GroupId).Children)).BookmarkId);
            }
            finally
            {
                group.RemoveBookamrkGroup();
            }
            // After removal, ReadGroup finds nothing and returns null.
            Assert.Null(ReadGroup(group.GroupId));
        }

        [Fact]
        public void RemovingAGroupRemovesItsBookmarksAndChildGroups()
        {
            BookmarkGroup group = CreateGroup();
            // The child is linked to the parent only through ParentGroupId.
            BookmarkGroup child = new BookmarkGroup { Name = "Child", ParentGroupId = group.GroupId };
            child.CreateBookmarkGroup();
            group.CreateNewBookmark(new Bookmark { Name = "Gone", Type = BookmarkType.Text, Text = "x" });
            // BookmarksManager.GetBookmarkGroups(parentId) lists the groups under a parent;
            // exactly the one child is expected.
            Assert.Equal(child.GroupId, Assert.Single(BookmarksManager.GetBookmarkGroups(group.GroupId)).GroupId);

            // A single call on the parent must also take away its child group and its bookmark.
            group.RemoveBookamrkGroup();

            Assert.Null(ReadGroup(group.GroupId));
            Assert.Empty(BookmarksManager.GetBookmarkGroups(group.GroupId));
            // A group made again under the same id finds none of the old bookmarks.
            group.CreateBookmarkGroup();
            try
            {
                // The group is stored again under its old id, so it is removed once more in the
                // finally block.
                Assert.Empty(ReadGroup(group.GroupId).Children);
            }
            finally
            {
                group.RemoveBookamrkGroup();
            }
        }

        [Fact]
        public void ABibleBookmarkWithSeveralRangesOpensTheSameRanges()
        {
            // The context menu stores the document's text form; opening reads it back.
            VerseRangeCollection ranges = new VerseRangeCollection
            {
                new VerseRange(new VerseNumber(43, 3, 16)),
                new VerseRange(new VerseNumber(43, 3, 18), new VerseNumber(43, 3, 20)),
                new VerseRange(new VerseNumber(1, 1, 1)),
            };
            // The ranges are a single verse, a three-verse span and a verse of another book placed
            // last. The check therefore covers both span ends and the kept order.
            BookmarkGroup group = CreateGroup();
            try
            {
                // Location holds the collection's text form, and nothing else identifies the
                // ranges.
                group.CreateNewBookmark(new Bookmark { Name = "John 3", Type = BookmarkType.BibleLocation, Location = ranges.ToString() });

                Bookmark read = (Bookmark)Assert.Single(ReadGroup(group.GroupId).Children);
                Assert.Equal(BookmarkType.BibleLocation, read.Type);
                // The VerseRangeCollection string constructor parses that text back into ranges.
                VerseRangeCollection opened = new VerseRangeCollection(read.Location);
                Assert.Equal(3, opened.Count);
                for (int i = 0; i < ranges.Count; i++)
                {
                    // Ranges are compared index by index, so a reordering on the round trip fails
                    // here.
                    Assert.Equal(ranges[i].VerseFrom, opened[i].VerseFrom);
                    Assert.Equal(ranges[i].VerseTo, opened[i].VerseTo);
                }
            }
            finally
            {
                group.RemoveBookamrkGroup();
            }
        }
    }
}
