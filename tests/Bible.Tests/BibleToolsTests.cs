/*
 * Imports test Bibles from files written into a per-test temporary folder: Zefania XML through
 * ZefaniaImportProcessor, and an INI settings file with a plain or encoded verse file through
 * LegacyImportProcessor. The results are read back through the BibleInfo listing. The Import
 * helper wires both processor events before ProcessFile, collecting each step and the final
 * result, whose IsError most tests check. Imported Bibles land in the shared Bibles folder, so
 * this collection runs without parallel overlap, and Dispose removes both the source folder and
 * the Bibles folder after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Bible.Common;
using Component.BibleTools.Import;
using Source.BibleData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// Imports write into the program's Bibles folder, which the Bible data tests list and remove;
    /// these tests run apart from them.
    /// </summary>
    [CollectionDefinition("Bible tools", DisableParallelization = true)]
    public class BibleToolsCollection
    {
    }

    /// <summary>
    /// Bibles imported from Zefania XML and from the legacy files, on files written here, and read
    /// back as the program lists them.
    /// </summary>
    [Collection("Bible tools")]
    public class BibleToolsTests : IDisposable
    {
        private static readonly string BiblesFolder = Path.Combine(CommonFunctions.GetApplicationRootFolder(), "Bibles");

        /// <summary>
        /// Genesis has two chapters and a caption before 1:1; Matthew 1:1 holds a gr element with a
        /// str attribute, which the import turns into text.
        /// </summary>
        private const string ZefaniaXml =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<XMLBIBLE biblename=\"Test\" type=\"x-bible\" version=\"2.0.1.18\">\n" +
            "  <INFORMATION><title>Zefania test</title><identifier>TZEF</identifier><language>ENG</language>" +
            "<publisher>Tester</publisher><date>2020</date><rights>Public domain</rights></INFORMATION>\n" +
            "  <BIBLEBOOK bnumber=\"1\" bname=\"Genesis\" bsname=\"Gen\">\n" +
            "    <CHAPTER cnumber=\"1\">\n" +
            "      <CAPTION vref=\"1\">The creation</CAPTION>\n" +
            "      <VERS vnumber=\"1\">In the beginning God created the heaven and the earth.</VERS>\n" +
            "      <VERS vnumber=\"2\">And the earth was without form, and void.</VERS>\n" +
            "    </CHAPTER>\n" +
            "    <CHAPTER cnumber=\"2\"><VERS vnumber=\"1\">Thus the heavens and the earth were finished.</VERS></CHAPTER>\n" +
            "  </BIBLEBOOK>\n" +
            "  <BIBLEBOOK bnumber=\"40\" bname=\"Matthew\" bsname=\"Matt\">\n" +
            "    <CHAPTER cnumber=\"1\"><VERS vnumber=\"1\">The book of the generation of <gr str=\"2424\">Jesus</gr> Christ.</VERS></CHAPTER>\n" +
            "  </BIBLEBOOK>\n" +
            "</XMLBIBLE>\n";

        /// <summary>
        /// The C# "\\n" puts a backslash and n into the file; the import turns it into CRLF, as the
        /// legacy test checks.
        /// </summary>
        private const string LegacySettings =
            "[BOOKS]\r\nBOOKCOUNT=2\r\n1=Genesis,Gen,x,2\r\n2=Exodus,Exod,x,1\r\n" +
            "[LANG_NAMES]\r\nLANG_VERSE=Verse\r\nLANG_CHAPTER=Chapter\r\nLANG_PSALM=Psalm\r\n" +
            "LANG_OLDTEST=Old Testament\r\nLANG_NEWTEST=New Testament\r\nLANG_APOCRYPHA=Apocrypha\r\nLANG_NUMB_TYPE=1\r\n" +
            "[BIBLIA]\r\ntlumaczenie=Legacy test\r\nskrot=TLEG\r\njezyk=en\r\nplik=tleg\r\ncopyright=Public domain\\nFree\r\n";

        /// <summary>
        /// Each line is a nine-digit verse code, '=', and the verse text.
        /// </summary>
        private const string LegacyVerses =
            "001001001=In the beginning God created the heaven and the earth.\r\n" +
            "001001002=And the earth was without form, and void.\r\n" +
            "001002001=Thus the heavens and the earth were finished.\r\n" +
            "002001001=Now these are the names of the children of Israel.\r\n";

        /// <summary>
        /// A fresh GUID folder per test instance keeps the source files of different tests apart.
        /// </summary>
        private readonly string _sourceFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public BibleToolsTests()
        {
            Directory.CreateDirectory(_sourceFolder);
        }

        public void Dispose()
        {
            Directory.Delete(_sourceFolder, true);
            if (Directory.Exists(BiblesFolder))
            {
                Directory.Delete(BiblesFolder, true);
            }
        }

        [Fact]
        public void ZefaniaBibleIsImportedWithBooksVersesAndHeadingsAndListed()
        {
            List<ImportStepEventArgs> steps = new List<ImportStepEventArgs>();
            ImportFinishedEventArgs finished = Import(new ZefaniaImportProcessor(), Write("bible.xml", ZefaniaXml), steps);

            Assert.False(finished.IsError, finished.Message);
            // Skip(1) drops the first step; each later step carries a book name, in file order.
            Assert.Equal(new[] { "Genesis", "Matthew" }, steps.Skip(1).Select(s => s.Message));
            BibleInfo bible = BibleInfo.FindAvailableBibles().Single(b => b.Code == "TZEF");
            Assert.Equal("Zefania test", bible.Title);
            Assert.Equal("en", bible.Language);
            Assert.Equal("publisher: Tester\r\ndate: 2020", bible.BibleInfoText);
            Assert.Equal("Public domain", bible.Copyright);
            Assert.Equal(new[] { "Gen", "Matt" }, bible.BibleBooks.OrderBy(b => b.Code.Book).Select(b => b.ShortName));
            Assert.Equal(2, bible.GetBibleBook(1).ChapterCount);

            Assert.Equal(new[] { "In the beginning God created the heaven and the earth.", "And the earth was without form, and void." },
                         bible.GetBibleBook(1).ReadChapterVerses(1).Select(v => v.Text));
            Assert.Equal("The creation", bible.ReadBibleText(new VerseNumber(1, 1, 1)).TextTitle);
            // The gr element becomes its word followed by G and the str number in parentheses.
            Assert.Equal("The book of the generation of Jesus(G2424) Christ.", bible.ReadBibleText(new VerseNumber(40, 1, 1)).Text);
            // The caption is the only heading and sits on the verse its vref names, 1:1.
            VerseText heading = Assert.Single(bible.GetTextPartsByType(TextPartType.MidTextTitle));
            Assert.Equal("001001001", heading.Location.ToString());
        }

        [Fact]
        public void LegacyBibleIsImportedFromItsSettingsTextAndInfoFiles()
        {
            string settingsPath = Write("tleg.ini", LegacySettings);
            Write("tleg.txt", LegacyVerses);
            Write("tleg.tin", "A test translation.");

            // Only the .ini path is passed; the .txt and .tin files are found beside it under the
            // shared name tleg.
            ImportFinishedEventArgs finished = Import(new LegacyImportProcessor(), settingsPath, new List<ImportStepEventArgs>());

            Assert.False(finished.IsError, finished.Message);
            BibleInfo bible = BibleInfo.FindAvailableBibles().Single(b => b.Code == "TLEG");
            Assert.Equal("Legacy test", bible.Title);
            Assert.Equal("A test translation.", bible.BibleInfoText);
            Assert.Equal("Public domain\r\nFree", bible.Copyright);
            Assert.Equal(new[] { "Verse", "Chapter", "Psalm", "Old Testament" }, new[] { bible.VerseName, bible.ChapterName, bible.PsalmName, bible.OldTestamentName });
            // LANG_NUMB_TYPE=1 maps to NumberingType.Arabic.
            Assert.Equal(NumberingType.Arabic, bible.NumberingType);
            Assert.Equal(new[] { "Genesis", "Exodus" }, bible.BibleBooks.OrderBy(b => b.Code.Book).Select(b => b.FullName));
            Assert.All(bible.BibleBooks, b => Assert.Equal(BibleBookGroup.OldTestamentGroupTypeName, b.GroupTypeName));
            Assert.Equal(new[] { "001001001", "001001002" }, bible.GetBibleBook(1).ReadChapterVerses(1).Select(v => v.Location.ToString()));
            Assert.Equal("Now these are the names of the children of Israel.", bible.ReadBibleText(new VerseNumber(2, 1, 1)).Text);
        }

        [Fact]
        public void LegacyEncodedVerseFileIsDecoded()
        {
            string settingsPath = Write("tleg.ini", LegacySettings);
            // Digits, '=' and line breaks are written as the encoded file holds them, in the ANSI
            // code page ('§' is 0xA7).
            byte[] digits = { 27, 12, 13, 8, 26, 25, 24, 23, 22, 21 };
            // Line breaks are first cut to "\n" so each becomes the one byte 7; each digit becomes
            // digits[its value], '=' becomes 0xA7, and other characters keep their own byte, which
            // holds because all are ASCII.
            byte[] encoded = LegacyVerses.Replace("\r\n", "\n").Select(c => char.IsDigit(c) ? digits[c - '0'] : c == '=' ? (byte)0xA7 : c == '\n' ? (byte)7 : (byte)c).ToArray();
            // Only tleg.trn is written and no tleg.txt, so the import must read the encoded file.
            File.WriteAllBytes(Path.Combine(_sourceFolder, "tleg.trn"), encoded);

            ImportFinishedEventArgs finished = Import(new LegacyImportProcessor(), settingsPath, new List<ImportStepEventArgs>());

            Assert.False(finished.IsError, finished.Message);
            BibleInfo bible = BibleInfo.FindAvailableBibles().Single(b => b.Code == "TLEG");
            Assert.Equal("Thus the heavens and the earth were finished.", bible.ReadBibleText(new VerseNumber(1, 2, 1)).Text);
            // Four verses from Genesis 1:1 to Exodus 1:1 show that every encoded line, line breaks
            // included, was decoded.
            Assert.Equal(4, bible.ReadBibleText(new VerseRange("001001001", "002001001")).Count);
        }

        [Fact]
        public void FailedImportsAreReportedAndLeaveNoBible()
        {
            // Malformed XML, a verse without a number (after the Bible was first saved), missing
            // settings, and settings without their verse file.
            string noNumber = ZefaniaXml.Replace("<VERS vnumber=\"2\">", "<VERS>");
            // The first file stops inside INFORMATION; the second lacks vnumber on Genesis 1:2.
            string[] zefaniaFiles = { Write("broken.xml", "<XMLBIBLE type=\"x-bible\"><INFORMATION>"), Write("nonumber.xml", noNumber) };
            // missing.ini is never written; tleg.ini is written with no tleg.txt or tleg.trn
            // beside it.
            string[] legacyFiles = { Path.Combine(_sourceFolder, "missing.ini"), Write("tleg.ini", LegacySettings) };

            foreach (string file in zefaniaFiles)
            {
                Assert.True(Import(new ZefaniaImportProcessor(), file, new List<ImportStepEventArgs>()).IsError, file);
            }
            foreach (string file in legacyFiles)
            {
                ImportFinishedEventArgs finished = Import(new LegacyImportProcessor(), file, new List<ImportStepEventArgs>());
                Assert.True(finished.IsError, file);
                // Legacy failures must name the file in their message.
                Assert.Contains(file, finished.Message);
            }

            // The ?? fallback lets the check pass whether the listing comes back null or empty.
            Assert.Empty(BibleInfo.FindAvailableBibles() ?? new System.Collections.ObjectModel.Collection<BibleInfo>());
            // The Zefania file without a verse number was saved before the import stopped, yet no
            // TZEF.btx remains.
            Assert.False(File.Exists(Path.Combine(BiblesFolder, "TZEF.btx")));
            Assert.False(File.Exists(Path.Combine(BiblesFolder, "TLEG.btx")));
        }

        [Fact]
        public void EditedBibleInformationIsSavedAndReadBack()
        {
            Import(new ZefaniaImportProcessor(), Write("bible.xml", ZefaniaXml), new List<ImportStepEventArgs>());
            BibleInfo bible = BibleInfo.FindAvailableBibles().Single(b => b.Code == "TZEF");

            // What the editor's fields write back before OK saves.
            bible.Title = "Edited title";
            // The new code is only saved into the file; the test expects SourcePath unchanged
            // rather than a renamed file.
            bible.Code = "TEDIT";
            bible.VerseName = "Vers";
            bible.ChapterName = "Kapitel";
            bible.PsalmName = "Psalm";
            bible.OldTestamentName = "Altes Testament";
            bible.NewTestamentName = "Neues Testament";
            bible.Language = "de";
            bible.Copyright = "Free";
            bible.SaveBibleInformation();

            // Single holds because the imported Bible is the only one in the folder.
            BibleInfo read = BibleInfo.FindAvailableBibles().Single();
            Assert.Equal(bible.SourcePath, read.SourcePath);
            Assert.Equal(new[] { "Edited title", "TEDIT", "Vers", "Kapitel", "Psalm", "Altes Testament", "Neues Testament", "de", "Free" },
                         new[] { read.Title, read.Code, read.VerseName, read.ChapterName, read.PsalmName, read.OldTestamentName, read.NewTestamentName, read.Language, read.Copyright });
            Assert.Equal(2, read.BibleBooks.Count);
            Assert.Equal(2, read.GetBibleBook(1).ReadChapterVerses(1).Count);
        }

        private string Write(string name, string content)
        {
            string path = Path.Combine(_sourceFolder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Subscribes to both events, as the import window does, and imports the file.
        /// </summary>
        private static ImportFinishedEventArgs Import(IImportProcessor processor, string filePath, List<ImportStepEventArgs> steps)
        {
            ImportFinishedEventArgs finished = null;
            // Handlers are attached before ProcessFile, and NotNull below requires ImportFinished
            // to be raised before ProcessFile returns.
            processor.ImportFinished += (sender, e) => finished = e;
            processor.ImportStep += (sender, e) => steps.Add(e);
            processor.ProcessFile(filePath);
            Assert.NotNull(finished);
            return finished;
        }
    }
}
