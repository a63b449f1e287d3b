using System.Resources;
using Bible.Common;

namespace Source.BookData
{
    /// <summary>
    /// Contains values for the types of section text.
    /// </summary>
    public enum BookTextType
    {
        /// <summary>
        /// Ordinary text.
        /// </summary>
        ParagraphText = 0,
        /// <summary>
        /// Obscure or extra information about the content.
        /// </summary>
        InfoText = 1,
        /// <summary>
        /// A chapter title/heading.
        /// </summary>
        ChapterTitle = 2,
        /// <summary>
        /// A string quoted from somewhere or another.
        /// </summary>
        QuotedText = 3,
        /// <summary>
        /// The chapter header. Typically reserved for running headers.
        /// </summary>
        ChapterHeader = 4,
        /// <summary>
        /// The chapter footer.
        /// </summary>
        ChapterFooter = 5,

        /// <summary>
        /// Values are stored as smallint in ChapterText.Type, so each number must stay fixed once
        /// books are saved.
        /// </summary>
        ParagraphTitleLevel1 = 6,

        /// <summary>
        /// Adding a member needs a new number; reusing one changes how existing stored text is
        /// read.
        /// </summary>
        ParagraphTitleLevel2 = 7,
    }
}
