/*
 * Loads an XML Bible whose root has type="x-bible" and builds a BibleInfo from its INFORMATION
 * element, then saves it. Each BIBLEBOOK's CHAPTER children are then turned into VerseText items,
 * added one book at a time. ReadBibleInformation fills the metadata and fixed labels,
 * PrepareVersePartText flattens a verse element's mixed markup into a single string, and
 * TranslateLanguage maps a few language names to two-letter codes. ImportStep reports progress per
 * book. When any exception ends the import, ImportFinished is raised with IsError set and an
 * already-saved Bible is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Source.BibleData;
namespace Component.BibleTools.Import
{
    public class ZefaniaImportProcessor : IImportProcessor
    {
        public event ImportFinishedEventHandler ImportFinished;
        public event ImportStepEventHandler ImportStep;
        public void ProcessFile(string filePath)
        {
            BibleInfo bibleInfo = null;
            try
            {
                // The DTD is parsed, but with XmlResolver set to null no external resources are
                // fetched. IgnoreWhitespace drops whitespace-only nodes, so PrepareVersePartText
                // sees only text that has content.
                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null, IgnoreWhitespace = true };
                XElement rootNode;
                using (XmlReader reader = XmlReader.Create(filePath, readerSettings))
                {
                    rootNode = XElement.Load(reader);
                }
                XElement informationNode = rootNode.Element("INFORMATION");
                // The type attribute is read from INFORMATION's parent, which is the document
                // root.
                XAttribute attribute = informationNode.Parent.Attribute("type");
                if (attribute == null)
                {
                    throw new ArgumentException("Unknown source type");
                }
                else
                {
                    if (attribute.Value != "x-bible")
                    {
                        throw new ArgumentException("The source file does not contain Bible text");
                    }
                }
                bibleInfo = ReadBibleInformation(informationNode);
                // Book metadata is saved before any verses are read, as in the legacy import.
                bibleInfo.SaveBibleInformation();
                // The collected information text is sent as a message with 0 progress.
                ImportStep(this, new ImportStepEventArgs(bibleInfo.BibleInfoText, 0, false));
                IEnumerable<XElement> bibleBookNodes = informationNode.Parent.Elements("BIBLEBOOK");
                // The book count is the divisor for per-book progress.
                int bookCount = bibleBookNodes.Count();
                int index = 0;
                foreach (XElement bibleBookNode in bibleBookNodes)
                {
                    BibleBook bibleBook = new BibleBook();
                    string bookNumber = GetAttributeStringValue(bibleBookNode, "bnumber");
                    if (!string.IsNullOrEmpty(bookNumber))
                        bibleBook.Code = new VerseNumber(int.Parse(bookNumber), 0, 0);
                    string bookName = GetAttributeStringValue(bibleBookNode, "bname");
                    // A missing bname or bsname falls back to the book number string, so both
                    // names are always set when bnumber is present.
                    if (!string.IsNullOrEmpty(bookName))
                        bibleBook.FullName = bookName;
                    else
                        bibleBook.FullName = bookNumber;
                    string shortName = GetAttributeStringValue(bibleBookNode, "bsname");
                    if (!string.IsNullOrEmpty(shortName))
                        bibleBook.ShortName = shortName;
                    else
                        bibleBook.ShortName = bookNumber;
                    // Progress is computed before index is incremented, using integer division.
                    // For example, the third of 66 books gives 2 * 100 / 66 = 3.
                    ImportStep(this, new ImportStepEventArgs(bibleBook.FullName, index * 100 / bookCount, false));
                    index += 1;
                    IEnumerable<XElement> chapterNodes = bibleBookNode.Elements("CHAPTER");
                    // ChapterCount is the number of CHAPTER elements, not the highest cnumber.
                    bibleBook.ChapterCount = chapterNodes.Count();
                    bibleInfo.BibleBooks.Add(bibleBook);
                    // Verses are collected per book and added once that book's chapters are done.
                    Collection<VerseText> bibleVerses = new Collection<VerseText>();
                    foreach (XElement chapterNode in chapterNodes)
                    {
                        // Every child element of a chapter becomes one VerseText holding exactly
                        // one TextPart.
                        IEnumerable<XElement> versePartNodes = chapterNode.Elements();
                        foreach (XElement versePartNode in versePartNodes)
                        {
                            VerseText bibleTextVerse = new VerseText();
                            // Every chapter needs cnumber and every child needs vnumber (a CAPTION
                            // names its verse by vref). A missing or non-numeric value fails the
                            // whole import.
                            bibleTextVerse.Location = new VerseNumber(bibleBook.Code.Book, int.Parse(chapterNode.Attribute("cnumber").Value), int.Parse((versePartNode.Attribute("vnumber") ?? versePartNode.Attribute("vref")).Value));
                            TextPart textPart = new TextPart();
                            textPart.Text = PrepareVersePartText(versePartNode, bibleTextVerse.Location.Book.Value);
                            // CAPTION becomes a mid-text title; VERS and any unknown element name
                            // become plain text.
                            switch (versePartNode.Name.LocalName)
                            {
                                case "CAPTION":
                                    textPart.TextType = TextPartType.MidTextTitle;
                                    break;
                                case "VERS":
                                default:
                                    textPart.TextType = TextPartType.Text;
                                    break;
                            }
                            bibleTextVerse.TextParts.Add(textPart);
                            bibleVerses.Add(bibleTextVerse);
                        }
                    }
                    bibleInfo.AddBibleVerses(bibleVerses);
                }
                bibleInfo.SaveBibleInformation();
                ImportFinished(this, new ImportFinishedEventArgs(string.Format(Properties.Resources.ImportedBibleTextFromText, filePath), false));
            }
            catch (Exception e)
            {
                // A Bible saved before the failure is removed, so that no half Bible is listed.
                if (bibleInfo != null && !string.IsNullOrEmpty(bibleInfo.SourcePath))
                {
                    BibleInfo.DeleteSourceFile(bibleInfo.SourcePath);
                }
                ImportFinished(this, new ImportFinishedEventArgs(string.Format(Properties.Resources.ImportFailedTextError, filePath), true));
            }
        }
        /// <summary>
        /// Builds a BibleInfo from INFORMATION's child elements and the root's version attribute.
        /// Missing elements are skipped, except title, language and identifier, which are read
        /// regardless.
        /// </summary>
        private BibleInfo ReadBibleInformation(XElement informationNode)
        {
            if (informationNode == null)
            {
                throw new ArgumentException("No Bible information available.");
            }
            BibleInfo bibleInfo = new BibleInfo();
            // Six elements are appended in a fixed order as "label: value" lines. For example,
            // publisher P and date D give "publisher: P\r\ndate: D\r\n" before trimming.
            string elementValue = GetElementStringValue(informationNode, "publisher");
            if (!string.IsNullOrEmpty(elementValue))
                bibleInfo.BibleInfoText += "publisher: " + elementValue + "\r\n";
            elementValue = GetElementStringValue(informationNode, "date");
            if (!string.IsNullOrEmpty(elementValue))
                bibleInfo.BibleInfoText += "date: " + elementValue + "\r\n";
            elementValue = GetElementStringValue(informationNode, "creator");
            if (!string.IsNullOrEmpty(elementValue))
                bibleInfo.BibleInfoText += "creator: " + elementValue + "\r\n";
            elementValue = GetElementStringValue(informationNode, "contributors");
            if (!string.IsNullOrEmpty(elementValue))
                bibleInfo.BibleInfoText += "contributors: " + elementValue + "\r\n";
            elementValue = GetElementStringValue(informationNode, "description");
            if (!string.IsNullOrEmpty(elementValue))
                bibleInfo.BibleInfoText += "description: " + elementValue + "\r\n";
            elementValue = GetElementStringValue(informationNode, "coverage");
            if (!string.IsNullOrEmpty(elementValue))
                bibleInfo.BibleInfoText += "coverage: " + elementValue + "\r\n";
            elementValue = GetElementStringValue(informationNode, "rights");
            if (!string.IsNullOrEmpty(elementValue))
                bibleInfo.Copyright += elementValue + "\r\n";
            // Trimming removes the trailing CRLF left by the last appended line.
            if (!string.IsNullOrEmpty(bibleInfo.BibleInfoText))
            {
                bibleInfo.BibleInfoText = bibleInfo.BibleInfoText.Trim();
            }
            if (!string.IsNullOrEmpty(bibleInfo.Copyright))
            {
                bibleInfo.Copyright = bibleInfo.Copyright.Trim();
            }
            // A missing title element leaves Title null.
            bibleInfo.Title = GetElementStringValue(informationNode, "title");
            bibleInfo.Language = TranslateLanguage(GetElementStringValue(informationNode, "language"));
            // The identifier also goes through TranslateLanguage, so an identifier "eng" becomes
            // the code "en".
            bibleInfo.Code = TranslateLanguage(GetElementStringValue(informationNode, "identifier"));
            // Labels are fixed short codes here, whereas the legacy import reads them from its
            // configuration.
            bibleInfo.ApocryphaName = "AP";
            bibleInfo.NewTestamentName = "NT";
            bibleInfo.OldTestamentName = "OT";
            bibleInfo.PsalmName = "PS";
            bibleInfo.ChapterName = "C";
            bibleInfo.VerseName = "V";
            bibleInfo.NumberingType = NumberingType.Normal;
            // The version attribute is read from the root. A malformed value makes the Version
            // constructor throw, and that fails the import.
            XAttribute versionAttribute = informationNode.Parent.Attribute("version");
            if (versionAttribute != null)
                bibleInfo.Version = new Version(versionAttribute.Value);
            return bibleInfo;
        }
        /// <summary>
        /// Joins a verse element's child nodes into one string, with a space after each node. It
        /// then removes the space before closing punctuation and trims the result. For example, the
        /// nodes "In", a gr element "word" with str "1", and "." give "In word(H1) ." and then "In
        /// word(H1).".
        /// </summary>
        private string PrepareVersePartText(XElement verseNode, int bookNumber)
        {
            StringBuilder result = new StringBuilder();
            // An element with no child elements returns its raw Value, untrimmed and without
            // spacing fixes.
            if (verseNode.HasElements)
            {
                foreach (var node in verseNode.Nodes())
                {
                    if (node.GetType() == typeof(XElement))
                    {
                        XElement element = (XElement)node;
                        if (element != null)
                        {
                            // Names are compared in lower case, so GR and gr are handled the same
                            // way.
                            switch (element.Name.LocalName.ToLower())
                            {
                                case "gr":
                                    XAttribute attribute = element.Attribute("str");
                                    if (attribute != null)
                                    {
                                        // The prefix depends on the book: H for books under 40, G
                                        // for 40 to 66, none above 66. Each space in str adds
                                        // another prefix, so str "1 2" in book 1 gives "(H1; H2)".
                                        if (bookNumber < 40)
                                        {
                                            result.AppendFormat("{0}(H{1})", element.Value.Trim(), attribute.Value.Replace(" ", "; H"));
                                        }
                                        else
                                        {
                                            if (bookNumber <= 66)
                                            {
                                                result.AppendFormat("{0}(G{1})", element.Value.Trim(), attribute.Value.Replace(" ", "; G"));
                                            }
                                            else
                                            {
                                                result.AppendFormat("{0}({1})", element.Value.Trim(), attribute.Value.Replace(" ", "; "));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        result.Append(element.Value.Trim());
                                    }
                                    break;
                                // Style and unknown elements keep only their inner text, so a gr
                                // nested inside them loses its str numbers.
                                case "style":
                                    result.Append(element.Value.Trim());
                                    break;
                                // Note text is wrapped as "[*text*]".
                                case "note":
                                    result.AppendFormat("[*{0}*]", element.Value.Trim());
                                    break;
                                // A div is processed recursively with the same book number, so its
                                // gr and note children keep their formatting.
                                case "div":
                                    result.Append(PrepareVersePartText(element, bookNumber));
                                    break;
                                default:
                                    result.Append(element.Value.Trim());
                                    break;
                            }
                        }
                    }
                    else
                    {
                        XText xt = node as XText;
                        if (xt != null)
                        {
                            result.Append(xt.Value.Trim());
                        }
                    }
                    // A space is added after every node, including nodes that are neither elements
                    // nor text.
                    result.Append(" ");
                }
            }
            else
            {
                return verseNode.Value;
            }
            // These replacements undo the space that the loop put before closing punctuation.
            result.Replace(" .", ".");
            result.Replace(" ,", ",");
            result.Replace(" ;", ";");
            result.Replace(" :", ":");
            result.Replace(" )", ")");
            result.Replace(" ]", "]");
            result.Replace(" >", ">");
            result.Replace(" !", "!");
            result.Replace(" ?", "?");
            return result.ToString().Trim();
        }
        /// <summary>
        /// Matching is case-insensitive. Values not listed are returned unchanged with their
        /// original casing.
        /// </summary>
        private string TranslateLanguage(string language)
        {
            switch (language.ToLower())
            {
                case "eng":
                case "english":
                    return "en";
                case "german":
                case "ger":
                    return "de";
                case "polish":
                case "pol":
                    return "pl";
                case "russian":
                case "rus":
                    return "ru";
                default:
                    return language;
            }
        }
        /// <summary>
        /// Returns null for a missing child; callers test the result with IsNullOrEmpty or store it
        /// as it is.
        /// </summary>
        private string GetElementStringValue(XElement informationNode, string childNodeName)
        {
            XElement childNode = informationNode.Element(childNodeName);
            return childNode == null ? null : childNode.Value;
        }
        private string GetAttributeStringValue(XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            return attribute == null ? null : attribute.Value;
        }
    }
}
