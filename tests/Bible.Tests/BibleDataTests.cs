/*
 * Builds small Bibles in the application's Bibles folder through BibleInfo itself, then checks
 * what reading, searching, listing, deleting, replacing and reference parsing give back.
 * CreateBible saves a Bible's information first and then adds seven verses. Codes turns results
 * into nine-digit book-chapter-verse codes, so whole result lists can be compared at once. All
 * tests share the one folder through the static BiblesFolder path, and xUnit calls Dispose after
 * each test, so Bibles made by one test are gone before the next.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Bible.Common;
using Bible.Common.Resource;
using Source.BibleData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// Bibles made in the program's Bibles folder through its own classes. One class, so that the
    /// tests sharing that folder run in turn; each one leaves the folder removed.
    /// </summary>
    public class BibleDataTests : IDisposable
    {
        /// <summary>
        /// Resolved once per run; the tests only remove or inspect the folder BibleInfo writes to,
        /// as the .btx path checked in the listing test shows.
        /// </summary>
        private static readonly string BiblesFolder = Path.Combine(CommonFunctions.GetApplicationRootFolder(), "Bibles");

        public void Dispose()
        {
            if (Directory.Exists(BiblesFolder))
            {
                Directory.Delete(BiblesFolder, true);
            }
        }

        [Fact]
        public void SavedBibleReadsBackByChapterVerseRangeAndHeadings()
        {
            CreateBible("TREAD", "Read");

            BibleInfo bible = BibleInfo.FindAvailableBibles().Single(b => b.Code == "TREAD");
            // Sorted by book number so the assertion does not depend on the order the books are
            // stored or read back in.
            Assert.Equal(new[] { "Genesis", "Exodus" }, bible.BibleBooks.OrderBy(b => b.Code.Book).Select(b => b.FullName));
            Assert.Equal(2, bible.GetBibleBook(1).ChapterCount);
            Assert.Equal("Old Testament", bible.OldTestamentName);
            Assert.Equal("Law", bible.BibleBookGroups.Single().Name);

            // Genesis 1 holds 1:1 to 1:3; neither Genesis 2:1 nor any Exodus verse may come back
            // with it.
            Assert.Equal(new[] { "001001001", "001001002", "001001003" }, Codes(bible.GetBibleBook(1).ReadChapterVerses(1)));
            // Genesis 2:1 was saved as a heading part followed by a text part; reading it back
            // splits them into TextTitle and Text.
            VerseText verse = bible.ReadBibleText(new VerseNumber(1, 2, 1));
            Assert.Equal("Thus the heavens and the earth were finished.", verse.Text);
            Assert.Equal("The seventh day", verse.TextTitle);
            Assert.Equal(new[] { "001001002", "001001003" }, Codes(bible.ReadBibleText(new VerseRange("001001002", "001001003"))));
            // The range crosses a chapter and a book: from 1:3 it runs through all of Genesis 2
            // and stops at Exodus 1:1, so Genesis 1:1-2 and Exodus 1:2 stay out.
            Assert.Equal(new[] { "001001003", "001002001", "001002002", "002001001" }, Codes(bible.ReadBibleText(new VerseRange("001001003", "002001001"))));
            // A chapter-level number (book 2, chapter 1) yields the whole chapter, so the two
            // ranges give one verse plus both verses of Exodus 1.
            Assert.Equal(new[] { "001001001", "002001001", "002001002" }, Codes(bible.ReadBibleText(new VerseRangeCollection { new VerseRange(new VerseNumber(1, 1, 1)), new VerseRange(new VerseNumber(2, 1)) })));
            Assert.Equal(new[] { "The seventh day" }, bible.GetTextPartsByType(TextPartType.MidTextTitle).Select(v => v.TextTitle));
        }

        [Fact]
        public void SearchFindsVersesWithTheWordOrQuotedPhraseOnly()
        {
            BibleInfo bible = CreateBible("TSEARCH", "Search");

            // Case-insensitive "god" matches the three verses with "God" (1:1, 1:3, 2:2);
            // case-sensitive finds none, as no verse has it in lower case.
            Assert.Equal(new[] { "001001001", "001001003", "001002002" }, Codes(Search(bible, "god", false)));
            Assert.Empty(Search(bible, "god", true));
            // The quoted phrase is one term and must appear with the other word: only 1:1 has both
            // "in the beginning" and "earth", while 1:2 has "earth" alone.
            Assert.Equal(new[] { "001001001" }, Codes(Search(bible, "\"in the beginning\" earth", false)));
            // Genesis 2:1 has "The seventh day" only in its heading and is not found; only 2:2
            // holds the phrase in its text.
            Assert.Equal(new[] { "001002002" }, Codes(Search(bible, "\"seventh day\"", false)));
            Assert.Empty(Search(bible, "Moses", false));
            // Characters such as "*" and "%" match nothing, neither everything nor an error.
            Assert.Empty(Search(bible, "* %", false));
        }

        [Fact]
        public void BiblesAreListedFromTheFolderAndDeletedOnesAreGone()
        {
            // The event is static, so the handler is removed in finally to keep it from collecting
            // events in later tests.
            List<ResourcesChangedEventArgs> changes = new List<ResourcesChangedEventArgs>();
            AvailableResourcesChangedEventHandler handler = e => changes.Add(e);
            BibleInfo.AvailableResourcesChanged += handler;
            try
            {
                // Beta is made first yet listed second, so the listing is sorted rather than in
                // creation order; title and code sort alike here.
                CreateBible("TLISTB", "Beta");
                CreateBible("TLISTA", "Alpha");
                Assert.Equal(new[] { "Alpha", "Beta" }, BibleInfo.FindAvailableBibles().Select(b => b.Title));

                BibleInfo.DeleteSourceFile("TLISTA");

                Assert.Equal(new[] { "Beta" }, BibleInfo.FindAvailableBibles().Select(b => b.Title));
                Assert.False(File.Exists(Path.Combine(BiblesFolder, "TLISTA.btx")));
                Assert.Equal(ResourceChangeType.Added, changes.First().ChangeType);
                Assert.Equal(ResourceChangeType.Deleted, changes.Last().ChangeType);
                Assert.Equal("Alpha", changes.Last().AffectedResource.Title);
            }
            finally
            {
                BibleInfo.AvailableResourcesChanged -= handler;
            }
        }

        [Fact]
        public void NewBibleWithTheCodeOfAnInstalledOneReplacesIt()
        {
            CreateBible("TTWICE", "First");
            CreateBible("TTWICE", "Second");

            BibleInfo bible = BibleInfo.FindAvailableBibles().Single(b => b.Code == "TTWICE");
            Assert.Equal("Second", bible.Title);
            // Three, not six, shows the first Bible's verses were replaced rather than merged.
            Assert.Equal(3, bible.GetBibleBook(1).ReadChapterVerses(1).Count);
        }

        [Fact]
        public void SaveThatFailsMidwayLeavesNoRows()
        {
            CreateBible("TOK", "Fine");
            // Both books share the short name "Gen", which the test expects the save to reject
            // with an exception partway.
            BibleInfo broken = new BibleInfo { Title = "Broken", Code = "TFAIL" };
            broken.BibleBooks.Add(new BibleBook { Code = new VerseNumber(1, null), ShortName = "Gen", FullName = "Genesis" });
            broken.BibleBooks.Add(new BibleBook { Code = new VerseNumber(2, null), ShortName = "Gen", FullName = "Exodus" });

            Assert.ThrowsAny<Exception>(() => broken.SaveBibleInformation());

            // The file stays on disk, yet only TOK is listed, so the failed save left nothing that
            // counts as a Bible.
            Assert.True(File.Exists(broken.SourcePath));
            Assert.Equal(new[] { "TOK" }, BibleInfo.FindAvailableBibles().Select(b => b.Code));
        }

        [Fact]
        public void TypedReferencesAreReadWithTheBookNames()
        {
            CreateBible("TTYPED", "Typed");

            // Short names with a trailing period, full names, lower case and spaces around the
            // dash are all read; in "gen 1:1, 3" the 3 takes book and chapter from 1:1.
            Assert.Equal("001001002-001001003", Parsed("Gen. 1:2-3"));
            Assert.Equal("001001003-001002001", Parsed("Genesis 1:3 - 2:1"));
            Assert.Equal("001001001;001001003", Parsed("gen 1:1, 3"));
            Assert.Equal("002001", Parsed("Exod 1"));
            // No installed Bible here has Matthew, so the parse returns null instead of a
            // collection.
            Assert.Null(BibleInfo.ParseTypedVerseText("Matt 5:3"));
        }

        /// <summary>
        /// Genesis 1:1-3 and 2:1-2 (2:1 under a heading) and Exodus 1:1-2, saved as a new Bible.
        /// </summary>
        private static BibleInfo CreateBible(string code, string title)
        {
            BibleInfo bible = new BibleInfo { Title = title, Code = code, Language = "en", OldTestamentName = "Old Testament" };
            bible.BibleBookGroups.Add(new BibleBookGroup("Law", BibleBookGroup.OldTestamentGroupTypeName));
            bible.BibleBooks.Add(new BibleBook { Code = new VerseNumber(1, null), ShortName = "Gen", FullName = "Genesis", GroupTypeName = BibleBookGroup.OldTestamentGroupTypeName });
            bible.BibleBooks.Add(new BibleBook { Code = new VerseNumber(2, null), ShortName = "Exod", FullName = "Exodus", GroupTypeName = BibleBookGroup.OldTestamentGroupTypeName });
            bible.SaveBibleInformation();

            // Built from parts, a heading before its text, instead of through the plain text
            // constructor.
            VerseText headed = new VerseText(bible, new VerseNumber(1, 2, 1));
            headed.TextParts.Add(new TextPart("The seventh day", TextPartType.MidTextTitle));
            headed.TextParts.Add(new TextPart("Thus the heavens and the earth were finished.", TextPartType.Text));
            bible.AddBibleVerses(new Collection<VerseText>
            {
                new VerseText(bible, new VerseNumber(1, 1, 1), "In the beginning God created the heaven and the earth."),
                new VerseText(bible, new VerseNumber(1, 1, 2), "And the earth was without form, and void."),
                new VerseText(bible, new VerseNumber(1, 1, 3), "And God said, Let there be light: and there was light."),
                headed,
                new VerseText(bible, new VerseNumber(1, 2, 2), "And on the seventh day God ended his work."),
                new VerseText(bible, new VerseNumber(2, 1, 1), "Now these are the names of the children of Israel."),
                new VerseText(bible, new VerseNumber(2, 1, 2), "Reuben, Simeon, Levi, and Judah."),
            });
            return bible;
        }

        private static Collection<VerseText> Search(BibleInfo bible, string findWhat, bool caseSensitive)
        {
            return BibleInfo.Search(new BibleSearchParameters(bible, findWhat, null, null, caseSensitive));
        }

        private static IEnumerable<string> Codes(IEnumerable<VerseText> verses)
        {
            return verses.Select(v => v.Location.ToString());
        }

        private static string Parsed(string reference)
        {
            // Ranges are joined with ";" in parsed order; a null result would throw here, so null
            // cases call ParseTypedVerseText directly.
            return string.Join(";", BibleInfo.ParseTypedVerseText(reference).Select(r => r.ToString()));
        }

        [Fact]
        public void AFileThatIsNoDatabaseIsDeletedWhenTheBiblesAreListed()
        {
            Directory.CreateDirectory(BiblesFolder);
            string broken = Path.Combine(BiblesFolder, "TNODB.btx");
            // Plain text under a .btx name stands for a damaged Bible file; listing must skip it
            // and delete it.
            File.WriteAllText(broken, "This file is not a database.");
            CreateBible("TINTACT", "Intact");

            Assert.Equal(new[] { "TINTACT" }, BibleInfo.FindAvailableBibles().Select(b => b.Code));
            Assert.False(File.Exists(broken));
        }
    }
}
