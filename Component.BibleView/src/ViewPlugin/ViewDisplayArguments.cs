using System.Collections.ObjectModel;
using System.Linq;
using Bible.Common.Actions;
using Component.BibleView.Objects;
using Source.BibleData;

namespace Component.BibleView.ViewPlugin
{
    /// <summary>
    /// What a Bible view shows: the opened chapter in every translation, the opened place, the
    /// verses to select and the words to highlight.
    /// </summary>
    public class ViewDisplayArguments
    {
        /// <summary>
        /// Reads the chapter of the opened place in each translation, in the given order, except
        /// that the first translation that has the book comes first: the views take the book,
        /// header and numbering from the first chapter.
        /// </summary>
        /// <param name="translations">The selected translations, leading translation first.</param>
        /// <param name="openDocArgs">The open request; its Document is the VerseNumber to show.</param>
        public ViewDisplayArguments(Collection<BibleInfo> translations, OpenDocumentEventArgs openDocArgs)
        {
            this.VerseNumber = (VerseNumber)openDocArgs.Document;
            this.RegExTextSelection = openDocArgs.RegExTextSelection;
            OpenBibleDocumentEventArgs bibleOpenArgs = openDocArgs as OpenBibleDocumentEventArgs;
            if (bibleOpenArgs != null)
            {
                this.VersesToSelect = bibleOpenArgs.VersesToSelect;
            }

            this.ChaptersInTranslations = new Collection<Chapter>();
            foreach (BibleInfo bible in translations)
            {
                this.ChaptersInTranslations.Add(new Chapter(bible, this.VerseNumber));
            }

            Chapter leadingChapter = this.ChaptersInTranslations.FirstOrDefault(c => c.BibleBook != null);
            if (leadingChapter != null)
            {
                this.ChaptersInTranslations.Remove(leadingChapter);
                this.ChaptersInTranslations.Insert(0, leadingChapter);
            }
        }

        public Collection<Chapter> ChaptersInTranslations { get; private set; }

        public VerseNumber VerseNumber { get; private set; }

        /// <summary>
        /// The verses shown in the selected-verse font; may be null.
        /// </summary>
        public VerseRangeCollection VersesToSelect { get; private set; }

        /// <summary>
        /// Regular expression of the words to highlight; may be null.
        /// </summary>
        public string RegExTextSelection { get; private set; }

        public bool RegExSelectionCaseSensitive { get; private set; }
    }
}
