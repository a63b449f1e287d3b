/*
 * Builds small Bibles in a per-test temporary folder and passes them, with an open-document
 * request, to ViewDisplayArguments. The tests then check the per-translation chapters it
 * assembles. Each entry in ChaptersInTranslations pairs a translation with the chapter of the
 * opened place. The tests pin down the order of the entries and what a translation without the
 * book receives.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Bible.Common.Actions;
using Component.BibleView.Objects;
using Component.BibleView.ViewPlugin;
using Source.BibleData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// Saving a Bible raises BibleInfo's static change event, which the Bible data tests watch;
    /// these tests run apart.
    /// </summary>
    [CollectionDefinition("Bible view", DisableParallelization = true)]
    public class BibleViewCollection
    {
    }

    /// <summary>
    /// What the Bible view shows for an opened place: the chapter in every selected translation,
    /// read from Bible files made here.
    /// </summary>
    [Collection("Bible view")]
    public class BibleViewTests : IDisposable
    {
        /// <summary>
        /// Not created here; Directory.Delete in Dispose throws on a missing folder, so this relies
        /// on the first save creating it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void OpenedPlaceIsReadInEveryTranslationLeadingFirst()
        {
            BibleInfo leading = CreateBible("LEAD", "In the beginning God created the heaven and the earth.", "And the earth was without form.");
            BibleInfo second = CreateBible("SECOND", "Am Anfang schuf Gott Himmel und Erde.", "Und die Erde war wuest und leer.");
            // Genesis 1:2 is opened, with the same verse to select and "earth" to highlight.
            VerseRangeCollection versesToSelect = new VerseRangeCollection { new VerseRange(new VerseNumber(1, 1, 2)) };

            ViewDisplayArguments shown = new ViewDisplayArguments(new Collection<BibleInfo> { leading, second },
                new OpenBibleDocumentEventArgs(new VerseNumber(1, 1, 2), "test", DocumentType.Bible, "Genesis 1:2", null, null, versesToSelect, "earth"));

            Assert.Equal(new[] { "LEAD", "SECOND" }, shown.ChaptersInTranslations.Select(c => c.TranslationName));
            // The whole chapter is read, not just the opened verse.
            Assert.Equal(new[] { "In the beginning God created the heaven and the earth.", "And the earth was without form." }, shown.ChaptersInTranslations[0].Verses.Select(v => v.Text));
            Assert.Equal(new[] { "001001001", "001001002" }, shown.ChaptersInTranslations[1].Verses.Select(v => v.Location.ToString()));
            // Each entry keeps the BibleBook of its own translation.
            Assert.Same(second, shown.ChaptersInTranslations[1].BibleBook.Bible);
            // Code is the six-digit chapter code, not the opened verse.
            Assert.Equal("001001", shown.ChaptersInTranslations[0].Code.ToString());
            Assert.Equal(1, shown.ChaptersInTranslations[0].ChapterNumber);
            Assert.Equal("001001002", shown.VerseNumber.ToString());
            // The selection collection is passed through as the same instance.
            Assert.Same(versesToSelect, shown.VersesToSelect);
            Assert.Equal("earth", shown.RegExTextSelection);
        }

        [Fact]
        public void TranslationWithTheBookLeadsAndOneWithoutIsKeptEmpty()
        {
            // withoutBook is passed first, yet ends up second because it has no Exodus.
            BibleInfo withoutBook = CreateBible("NOEXOD", "In the beginning.");
            BibleInfo withBook = CreateBible("EXOD", "In the beginning.");
            // Exodus and its verse are added after the save; the leading entry below is read from
            // them.
            withBook.BibleBooks.Add(new BibleBook { Code = new VerseNumber(2, null), ShortName = "Exod", FullName = "Exodus" });
            withBook.AddBibleVerses(new Collection<VerseText> { new VerseText(withBook, new VerseNumber(2, 1, 1), "Now these are the names.") });

            ViewDisplayArguments shown = new ViewDisplayArguments(new Collection<BibleInfo> { withoutBook, withBook },
                new OpenDocumentEventArgs(new VerseNumber(2, 1), "test", DocumentType.Bible, "Exodus 1", null));

            Assert.Equal(new[] { "EXOD", "NOEXOD" }, shown.ChaptersInTranslations.Select(c => c.TranslationName));
            Assert.Equal("Now these are the names.", shown.ChaptersInTranslations[0].Verses.Single().Text);
            // A translation without the book stays in the list, with null book and verses, instead
            // of being dropped.
            Assert.Null(shown.ChaptersInTranslations[1].BibleBook);
            Assert.Null(shown.ChaptersInTranslations[1].Verses);
            // OpenDocumentEventArgs carries no verses to select.
            Assert.Null(shown.VersesToSelect);
        }

        /// <summary>
        /// A Bible file in this test's folder with Genesis 1 of the given verses.
        /// </summary>
        private BibleInfo CreateBible(string code, params string[] verses)
        {
            BibleInfo bible = new BibleInfo(Path.Combine(_folder, code + ".btx")) { Title = code, Code = code, Language = "en" };
            bible.BibleBooks.Add(new BibleBook { Code = new VerseNumber(1, null), ShortName = "Gen", FullName = "Genesis", GroupTypeName = BibleBookGroup.OldTestamentGroupTypeName });
            bible.SaveBibleInformation();
            // Verse numbers run from 1 in the order the texts are given.
            bible.AddBibleVerses(new Collection<VerseText>(verses.Select((text, i) => new VerseText(bible, new VerseNumber(1, 1, i + 1), text)).ToList()));
            return bible;
        }
    }
}
