/*
 * Tests create throwaway Bibles through CreateBible and record their codes. Dispose deletes each
 * one's source file and puts the shared "SelectedBibles" entry back to what it held before the
 * test. The tests cover how Configuration keeps, publishes and writes the chosen translations and
 * explorer groups, using a round trip through a temporary XML file. They also check that search
 * stays within From/To bounds and obeys its last flag, and that section headings are listed per
 * book.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Bible.Common;
using Bible.Common.Data;
using Component.BibleManager.Data;
using Component.BibleManager.DockPanel;
using Source.BibleData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// These tests install Bibles and publish "SelectedBibles", which other tests read; they run
    /// apart from them.
    /// </summary>
    [CollectionDefinition("BibleComponents", DisableParallelization = true)]
    public class BibleComponentsCollection
    {
    }

    /// <summary>
    /// The Bible manager's translation choice and the cores of the Bible search page and the
    /// sections list, on Bibles installed here and removed afterwards.
    /// </summary>
    [Collection("BibleComponents")]
    public class BibleComponentsTests : IDisposable
    {
        /// <summary>
        /// Read when the test class is constructed, before any test publishes, so Dispose can
        /// restore the shared entry; it is null when the key was absent.
        /// </summary>
        private readonly object _publishedBefore = SettingsBucket.DataBucket.ContainsKey("SelectedBibles") ? SettingsBucket.DataBucket["SelectedBibles"] : null;

        /// <summary>
        /// Every code made by CreateBible, so Dispose can delete each Bible even when an assertion
        /// fails part way.
        /// </summary>
        private readonly List<string> _codes = new List<string>();

        public void Dispose()
        {
            foreach (string code in _codes)
            {
                BibleInfo.DeleteSourceFile(code);
            }

            // Falls back to an empty collection when nothing was published before, so this test's
            // Bibles don't stay selected for other tests.
            SettingsBucket.DataBucket["SelectedBibles"] = _publishedBefore ?? new Collection<BibleInfo>();
        }

        [Fact]
        public void ChosenTranslationsAreKeptAndPublishedLeadingFirst()
        {
            CreateBible("TSELA", "Alpha");
            CreateBible("TSELB", "Beta");
            Configuration configuration = new Configuration();
            // The prefix filter leaves out any other installed Bibles; the assertions then expect
            // TSELB first, so the order given here is the one that is kept, and its first entry
            // leads.
            configuration.SetSelectedBibles(BibleInfo.FindAvailableBibles().Where(b => b.Code.StartsWith("TSEL")).Reverse());

            Assert.Equal(new[] { "TSELB", "TSELA" }, BibleInfo.GetSelectedBibles().Select(b => b.Code));
            Assert.Equal("TSELB", BibleInfo.GetLeadingTranslation().Code);

            configuration.ExplorerConfiguration.GroupNameToShow = "Mine";
            Group testament = new Group("$NT", GroupItemType.Group);
            testament.SubItems.Add(new Group("043", GroupItemType.BibleBook));
            configuration.ExplorerConfiguration.BibleManagerGroups.Add(new CustomGroupInformation { GroupName = "Mine", LanguageFilter = "en", BibleManagerGroups = { testament } });
            // A fresh name in the temp folder avoids clashes between runs; the finally deletes the
            // file even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                // Round trip: the configuration read back must carry the selection order, the
                // group to show and the nested group tree, including each item's value and type.
                Assert.True(configuration.WriteConfiguration(file, this));
                Configuration read = Configuration.ReadConfiguration(file, this);

                Assert.Equal(new[] { "TSELB", "TSELA" }, read.SelectedBibles);
                Assert.Equal("Mine", read.ExplorerConfiguration.GroupNameToShow);
                Group readTestament = read.ExplorerConfiguration.BibleManagerGroups.Single(g => g.GroupName == "Mine").BibleManagerGroups.Single();
                Assert.Equal("$NT", readTestament.Value);
                Assert.Equal(new[] { "043" }, readTestament.SubItems.Select(g => g.Value));
                Assert.Equal(GroupItemType.BibleBook, readTestament.SubItems[0].GroupItemType);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UninstalledChoicesAreLeftOutAndNoneGivesTheFirstInstalledBible()
        {
            CreateBible("TSELC", "Gamma");
            Configuration configuration = new Configuration();
            // "NOTINSTALLED" is never created, so publishing must drop it and keep only TSELC.
            configuration.SelectedBibles.Add("NOTINSTALLED");
            configuration.SelectedBibles.Add("TSELC");

            configuration.PublishSelectedBibles();
            Assert.Equal(new[] { "TSELC" }, BibleInfo.GetSelectedBibles().Select(b => b.Code));

            // With nothing chosen, the leading translation is the first available Bible;
            // Assert.Same checks for that very instance, not just an equal one.
            configuration.SelectedBibles.Remove("TSELC");
            configuration.PublishSelectedBibles();
            Assert.Same(BibleInfo.FindAvailableBibles()[0], BibleInfo.GetLeadingTranslation());

            // A path that does not exist reads as a configuration with no selected Bibles instead
            // of failing.
            Assert.Empty(Configuration.ReadConfiguration(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"), this).SelectedBibles);
        }

        [Fact]
        public void SearchFindsTheWordsWithinTheChosenBooksOnly()
        {
            BibleInfo bible = CreateBible("TSRCH", "Search");
            BibleBook matthew = bible.GetBibleBook(40);
            BibleBook john = bible.GetBibleBook(43);

            // As the search page fills them: From and To from the chosen books' numbers.
            Assert.Equal(new[] { "040005001", "043003001" }, Codes(BibleInfo.Search(new BibleSearchParameters(bible, "love", null, null, false))));
            // From at John 1:1 leaves only the John hit, 043003001.
            Assert.Equal(new[] { "043003001" }, Codes(BibleInfo.Search(new BibleSearchParameters(bible, "love", new VerseNumber(john.Code.Book, 1, 1), null, false))));
            // To at Matthew 1:1 still yields Matthew 5:1, so the upper bound covers the whole book
            // and not only the verses up to 1:1.
            Assert.Equal(new[] { "040005001" }, Codes(BibleInfo.Search(new BibleSearchParameters(bible, "love", null, new VerseNumber(matthew.Code.Book, 1, 1), false))));
            // With the last flag set, "Love" finds nothing although the text has "love", so the
            // flag makes case count.
            Assert.Empty(BibleInfo.Search(new BibleSearchParameters(bible, "Love", null, null, true)));
            // No hit gives an empty result, not null.
            Assert.Empty(BibleInfo.Search(new BibleSearchParameters(bible, "hate", null, null, false)));
        }

        [Fact]
        public void SectionHeadingsAreListedInBibleOrderUnderTheirBooks()
        {
            BibleInfo bible = CreateBible("TSECT", "Sections");

            // Only MidTextTitle parts are gathered; the plain text parts and verse 40:5:2, which
            // has no heading, are not listed.
            Collection<VerseText> sections = bible.GetTextPartsByType(TextPartType.MidTextTitle);

            Assert.Equal(new[] { "The Beatitudes", "The new birth" }, sections.Select(s => s.TextTitle));
            // Each heading's Location.Book leads back to its book, with Matthew before John in
            // Bible order.
            Assert.Equal(new[] { "Matthew", "John" }, sections.Select(s => bible.GetBibleBook(s.Location.Book.Value).FullName));
        }

        /// <summary>
        /// A New Testament Bible: Matthew (book 40) and John (book 43), a heading in each.
        /// </summary>
        private BibleInfo CreateBible(string code, string title)
        {
            // Recorded first, so Dispose still removes a Bible whose creation fails part way.
            _codes.Add(code);
            BibleInfo bible = new BibleInfo { Title = title, Code = code, Language = "en", NewTestamentName = "New Testament" };
            bible.BibleBooks.Add(new BibleBook { Code = new VerseNumber(40, null), ShortName = "Matt", FullName = "Matthew", ChapterCount = 5 });
            bible.BibleBooks.Add(new BibleBook { Code = new VerseNumber(43, null), ShortName = "John", FullName = "John", ChapterCount = 3 });
            bible.SaveBibleInformation();

            // Two verses hold a heading followed by text, and one holds text only, so search and
            // section listing both work on verses with mixed parts.
            VerseText beatitudes = new VerseText(bible, new VerseNumber(40, 5, 1));
            beatitudes.TextParts.Add(new TextPart("The Beatitudes", TextPartType.MidTextTitle));
            beatitudes.TextParts.Add(new TextPart("Blessed are they that love peace.", TextPartType.Text));
            VerseText birth = new VerseText(bible, new VerseNumber(43, 3, 1));
            birth.TextParts.Add(new TextPart("The new birth", TextPartType.MidTextTitle));
            birth.TextParts.Add(new TextPart("This is my commandment, that ye love one another.", TextPartType.Text));
            bible.AddBibleVerses(new Collection<VerseText>
            {
                beatitudes,
                new VerseText(bible, new VerseNumber(40, 5, 2), "Blessed are the meek."),
                birth,
            });
            return bible;
        }

        private static IEnumerable<string> Codes(IEnumerable<VerseText> verses)
        {
            // Location.ToString gives three digits each for book, chapter and verse; for example,
            // 43:3:1 gives 043003001.
            return verses.Select(v => v.Location.ToString());
        }
    }
}
