/*
 * Checks the value types for Bible places: VerseNumber parsed from and printed as zero-padded
 * codes, compared and hashed, and VerseRange and VerseRangeCollection read from codes and printed
 * with names from a list of BibleBook objects. No file or Bible is needed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Source.BibleData;
using Xunit;

namespace Bible.Tests
{
    public class BibleLocationTests
    {
        [Fact]
        public void VerseCodesParseIntoBookChapterAndVerse()
        {
            // Three digits each for book, chapter and verse: "043003016" is book 43, chapter 3,
            // verse 16; a six-digit code has no verse and is a chapter.
            VerseNumber verse = new VerseNumber("043003016");
            Assert.Equal(new int?[] { 43, 3, 16 }, new[] { verse.Book, verse.Chapter, verse.Verse });
            Assert.Equal("043003016", verse.ToString());
            Assert.True(new VerseNumber("043003").IsChapter());
            Assert.True(new VerseNumber(43, 3).IsChapter());
            // Chapter and verse zero mark a whole book.
            Assert.True(new VerseNumber(43, 0, 0).IsBook());
            Assert.Equal("043003", new VerseNumber(43, 3).ToString());
        }

        [Fact]
        public void VersesCompareByBookThenChapterThenVerse()
        {
            VerseNumber john316 = new VerseNumber(43, 3, 16);
            Assert.True(john316 == new VerseNumber("043003016"));
            Assert.True(john316 < new VerseNumber(43, 3, 17));
            Assert.True(john316 < new VerseNumber(43, 4, 1));
            Assert.True(john316 > new VerseNumber(42, 24, 53));
            Assert.True(john316 <= new VerseNumber(43, 3, 16));
            // Chapter 3 comes before chapter 10 even though verse 16 is larger than verse 1.
            Assert.True(john316.CompareTo(new VerseNumber(43, 10, 1)) < 0);

            VerseRange range = new VerseRange(new VerseNumber(43, 3, 16), new VerseNumber(43, 4, 2));
            Assert.True(range.IsVerseWithinRange(new VerseNumber(43, 3, 36)));
            // Both ends of a range are inside it.
            Assert.True(range.IsVerseWithinRange(new VerseNumber(43, 4, 2)));
            Assert.False(range.IsVerseWithinRange(new VerseNumber(43, 4, 3)));
            Assert.False(range.IsVerseWithinRange(new VerseNumber(43, 3, 15)));
        }

        [Fact]
        public void EqualVersesAreEqualAndFoundInSets()
        {
            VerseNumber john316 = new VerseNumber(43, 3, 16);
            Assert.True(john316.Equals(new VerseNumber("043003016")));
            Assert.True(john316.Equals((object) new VerseNumber("043003016")));
            Assert.False(john316.Equals(new VerseNumber(43, 3, 17)));
            Assert.False(john316.Equals((VerseNumber) null));

            // Finding new but equal instances, the empty VerseNumber included, needs GetHashCode
            // to agree with Equals.
            HashSet<VerseNumber> set = new HashSet<VerseNumber> { new VerseNumber(), new VerseNumber(43, 3) };
            Assert.True(set.Contains(new VerseNumber()));
            Assert.True(set.Contains(new VerseNumber(43, 3)));
        }

        [Fact]
        public void RangesReadFromCodesAndNameBooksByTheirNumbers()
        {
            VerseRangeCollection ranges = new VerseRangeCollection("043003016-043004002");
            Assert.True(ranges[0].VerseFrom == new VerseNumber(43, 3, 16));
            Assert.True(ranges[0].VerseTo == new VerseNumber(43, 4, 2));
            Assert.Equal("043003016-043004002", ranges.ToString());
            // Ranges are separated by ";", and a range of one verse prints as a single code.
            Assert.Equal("043003016-043003018;043004002", new VerseRangeCollection("043003016-043003018;043004002").ToString());

            // A Bible of the New Testament only: John is its fourth book, number 43.
            Collection<BibleBook> books = new Collection<BibleBook>();
            foreach (int book in new[] { 40, 41, 42, 43 })
            {
                books.Add(new BibleBook { Code = new VerseNumber(book, null), ShortName = "B" + book, FullName = "Book " + book });
            }

            // false picks the full name, true the short one; the last argument goes between
            // chapter and verse.
            Assert.Equal("Book 43 3:16", new VerseNumber(43, 3, 16).ToString(books, false, ":"));
            // With both ends in one chapter, the end shows only its verse, 18.
            Assert.Equal("B43 3:16 - 18", new VerseRange("043003016", "043003018").ToString(books, true, ":"));
            Assert.Equal("B43", new VerseNumber(43, null).ToString(books, true));
        }
    }
}
