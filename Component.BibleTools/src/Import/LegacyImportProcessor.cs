/*
 * Imports a Bible from a legacy configuration file and a verse file that shares its base name.
 * ProcessFile parses the configuration into a BibleInfo and saves it. It then reads the verses
 * from the .txt file or, when there is none, from the .trn file, which is first passed through
 * DeCodeString. ImportStep reports book names while parsing and percentage progress while reading
 * verses. Any exception ends in a single ImportFinished with IsError set.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.ObjectModel;
using Bible.Common;
using Source.BibleData;
namespace Component.BibleTools.Import
{
    public class LegacyImportProcessor : IImportProcessor
    {
        public event ImportFinishedEventHandler ImportFinished;
        public event ImportStepEventHandler ImportStep;
        /// <summary>
        /// Steps run in order: parse the configuration, attach the optional .tin text, stamp the
        /// version, save, import the verses, then save again. Only after that is ImportFinished
        /// raised.
        /// </summary>
        public void ProcessFile(string filePath)
        {
            BibleInfo bible = null;
            try
            {
                // The configuration is read with File.ReadAllText's default encoding detection,
                // while the verse file is read with the ANSI code page.
                string text = File.ReadAllText(filePath);
                string sourceFile = "";
                bible = ParseConfigFile(text, ref sourceFile);
                // The .tin file is optional, and any error while reading it is swallowed, so
                // BibleInfoText simply stays as parsed.
                string tinFilePath = Path.ChangeExtension(filePath, "tin");
                if (File.Exists(tinFilePath))
                {
                    try
                    {
                        bible.BibleInfoText = File.ReadAllText(tinFilePath);
                    }
                    catch
                    { }
                }
                // Every Bible imported this way gets the same fixed version, whatever the
                // configuration says.
                bible.Version = new Version(1, 20, 2, 0);
                // If any later step throws, the catch below deletes the file named by SourcePath
                // when that property is set.
                bible.SaveBibleInformation();
                CommonFunctions.DoEvents();
                // A .txt verse file takes precedence over a .trn file of the same name. Only a
                // .trn goes through DeCodeString.
                string sourceFilePath = Path.ChangeExtension(filePath, "txt");
                if (File.Exists(sourceFilePath))
                {
                    ImportTextFile(bible, sourceFilePath);
                }
                else
                {
                    sourceFilePath = Path.ChangeExtension(filePath, "trn");
                    ImportTextFile(bible, sourceFilePath);
                }
                // Saved a second time so that the stored Bible reflects the verses just added.
                bible.SaveBibleInformation();
                ImportFinished(this, new ImportFinishedEventArgs(string.Format(Properties.Resources.ImportedBibleTextFromText, filePath), false));
            }
            catch (Exception e)
            {
                // A Bible saved before the failure is removed, so that no half Bible is listed.
                if (bible != null && !string.IsNullOrEmpty(bible.SourcePath))
                {
                    BibleInfo.DeleteSourceFile(bible.SourcePath);
                }
                ImportFinished(this, new ImportFinishedEventArgs(string.Format(Properties.Resources.ImportFailedTextError, filePath), true));
            }
        }
        /// <summary>
        /// Reads the whole verse file, turns each "key=text" line into a VerseText and adds them
        /// all to the Bible in one AddBibleVerses call. The reader is closed in the finally block
        /// even when parsing throws.
        /// </summary>
        private void ImportTextFile(BibleInfo bible, string filePath)
        {
            Collection<VerseText> bibleVerses = new Collection<VerseText>();
            StreamReader sr = null;
            try
            {
                // The verse file is read with the system ANSI code page (Encoding.Default was that
                // on .NET Framework; now it is UTF-8).
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                sr = new StreamReader(filePath, Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage));
                string txtContent = sr.ReadToEnd();
                // Decoding must come before trimming and splitting, because DeCodeString is what
                // turns the bell characters into line breaks.
                if (Path.GetExtension(filePath).Equals(".trn"))
                {
                    txtContent = DeCodeString(txtContent);
                }
                txtContent = txtContent.Trim();
                // Carriage returns are removed so that CRLF and LF files split into the same
                // lines.
                txtContent = txtContent.Replace("\r", "");
                string[] splittedText = txtContent.Split('\n');
                int lineCount = splittedText.Length;
                for (int i = 0; i < lineCount; i++)
                {
                    // Lines of 10 characters or fewer, blank lines included, are skipped and never
                    // reach the split below.
                    if (splittedText[i].Length > 10)
                    {
                        // Part 0 is the verse key passed to VerseNumber and part 1 is the text.
                        // Anything after a second '=' is dropped.
                        string[] splittedVerse = splittedText[i].Split('=');
                        VerseText bibleTextVerse = new VerseText(bible, new VerseNumber(splittedVerse[0]), splittedVerse[1]);
                        bibleVerses.Add(bibleTextVerse);
                    }
                    // Progress is reported at i = 0, 50, 100 and so on, using integer division.
                    // For example, i = 50 with 200 lines gives 50 * 100 / 200 = 25.
                    if (i % 50 == 0)
                    {
                        ImportStep(this, new ImportStepEventArgs(null, i * 100 / lineCount, false));
                    }
                }
                bible.AddBibleVerses(bibleVerses);
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }
        /// <summary>
        /// Applies a fixed character substitution table to the whole text. The two-character pair
        /// is replaced with "00" first; otherwise the single-character replacement of its first
        /// character would break the pair apart. Afterwards '§' becomes '=' so that lines split
        /// like a .txt file, and the bell character becomes CRLF.
        /// </summary>
        private string DeCodeString(string sStr)
        {
            char[] achInd = { (char)27, (char)127 };
            string swCode = string.Format("{0}{1}", achInd[0], achInd[1]);
            sStr = sStr.Replace(swCode, "00");
            sStr = sStr.Replace((char)27, (char)48);
            sStr = sStr.Replace((char)21, (char)57);
            sStr = sStr.Replace((char)22, (char)56);
            sStr = sStr.Replace((char)23, (char)55);
            sStr = sStr.Replace((char)24, (char)54);
            sStr = sStr.Replace((char)25, (char)53);
            sStr = sStr.Replace((char)26, (char)52);
            sStr = sStr.Replace((char)8, (char)51);
            sStr = sStr.Replace((char)13, (char)50);
            sStr = sStr.Replace((char)12, (char)49);
            sStr = sStr.Replace("§", "=");
            sStr = sStr.Replace("\a", "\r\n");
            return sStr;
        }
        /// <summary>
        /// Parses a line-based configuration with three section headers: [BOOKS], [LANG_NAMES] and
        /// [BIBLIA]. A header switches to its section, and lines before any header are ignored.
        /// Within a section, keys the switch does not know are ignored. The source file name from
        /// the "plik" key is returned through sourceFile.
        /// </summary>
        private BibleInfo ParseConfigFile(string fileContent, ref string sourceFile)
        {
            fileContent = fileContent.Replace("\r", "");
            string[] lines = fileContent.Split('\n');
            BibleInfo bible = new BibleInfo();
            bool isOnBookList = false;
            bool isOnTranslationInfo = false;
            bool isOnLanguages = false;
            // The value -1 matches no entry, so book lines are ignored until an entry numbered 1
            // starts the sequence.
            int bookNumber = -1;
            foreach (string line in lines)
            {
                if (line.Trim() == "[BOOKS]")
                {
                    isOnBookList = true;
                    isOnTranslationInfo = false;
                    isOnLanguages = false;
                    continue;
                }
                else if (line.Trim() == "[LANG_NAMES]")
                {
                    isOnBookList = false;
                    isOnTranslationInfo = false;
                    isOnLanguages = true;
                    continue;
                }
                else if (line.Trim() == "[BIBLIA]")
                {
                    isOnBookList = false;
                    isOnTranslationInfo = true;
                    isOnLanguages = false;
                    continue;
                }
                if (isOnLanguages)
                {
                    string[] splittedLange = line.Split('=');
                    switch (splittedLange[0])
                    {
                        case "LANG_VERSE":
                            bible.VerseName = splittedLange[1];
                            break;
                        case "LANG_CHAPTER":
                            bible.ChapterName = splittedLange[1];
                            break;
                        case "LANG_PSALM":
                            bible.PsalmName = splittedLange[1];
                            break;
                        case "LANG_OLDTEST":
                            bible.OldTestamentName = splittedLange[1];
                            break;
                        case "LANG_NEWTEST":
                            bible.NewTestamentName = splittedLange[1];
                            break;
                        case "LANG_APOCRYPHA":
                            bible.ApocryphaName = splittedLange[1];
                            break;
                        case "LANG_NUMB_TYPE":
                            // A value of "0" means Normal numbering; any other value means Arabic.
                            if (splittedLange[1] == "0")
                                bible.NumberingType = NumberingType.Normal;
                            else
                                bible.NumberingType = NumberingType.Arabic;
                            break;
                    }
                }
                // Translation-info lines end with continue; the other sections rely on their flags
                // being mutually exclusive.
                if (isOnTranslationInfo)
                {
                    string[] splittedTi = line.Split('=');
                    switch (splittedTi[0])
                    {
                        case "tlumaczenie":
                            bible.Title = splittedTi[1];
                            break;
                        case "skrot":
                            bible.Code = splittedTi[1];
                            break;
                        case "jezyk":
                            bible.Language = splittedTi[1];
                            break;
                        case "plik":
                            sourceFile = splittedTi[1];
                            break;
                        case "copyright":
                            if (splittedTi.Length > 1)
                            {
                                bible.Copyright = splittedTi[1].Replace("\\n", "\r\n");
                            }
                            break;
                    }
                    continue;
                }
                if (isOnBookList)
                {
                    // The BOOKCOUNT line is skipped, so the count comes only from the entries
                    // actually parsed.
                    if (line.StartsWith("BOOKCOUNT"))
                    {
                        continue;
                    }
                    // Both '=' and ',' separate fields. For example, "2=Name,Short,x,40" gives 2,
                    // Name, Short, x, 40: full name, short name, and a chapter count from index 4.
                    string[] splittedBookName = line.Split('=', ',');
                    // An entry numbered 1 restarts the sequence. After that, an entry is accepted
                    // only when its number equals the next expected one, and a mismatched entry is
                    // skipped without advancing.
                    if (splittedBookName[0] == "1")
                    {
                        bookNumber = 1;
                    }
                    if (splittedBookName.Length != 0 && bookNumber.ToString() == splittedBookName[0])
                    {
                        BibleBook book = new BibleBook();
                        // Books 1 to 39 go to the Old Testament group, 40 to 66 to the New
                        // Testament, and any higher number to the Apocrypha.
                        if (bookNumber <= 39)
                        {
                            book.GroupTypeName = BibleBookGroup.OldTestamentGroupTypeName;
                        }
                        else
                        {
                            if (bookNumber <= 66)
                            {
                                book.GroupTypeName = BibleBookGroup.NewTestamentGroupTypeName;
                            }
                            else
                            {
                                book.GroupTypeName = BibleBookGroup.ApocryphaGroupTypeName;
                            }
                        }
                        book.FullName = splittedBookName[1];
                        book.ShortName = splittedBookName[2];
                        // A non-numeric chapter count throws here, and that fails the whole import
                        // through ProcessFile's catch.
                        book.ChapterCount = int.Parse(splittedBookName[4]);
                        book.Code = new VerseNumber(bookNumber, 0, 0);
                        bible.BibleBooks.Add(book);
                        // Each book is reported with progress 0 and the message "number<TAB>full
                        // name".
                        ImportStep(this, new ImportStepEventArgs(string.Format("{0}\t{1}", bookNumber, book.FullName), 0, false));
                        bookNumber++;
                    }
                }
            }
            return bible;
        }
    }
}
