using System;

namespace Source.BookData
{
    /// <summary>
    /// One section of a chapter: a paragraph, a title, a quote or data.
    /// </summary>
    public class ChapterText : IBookLocalizable
    {
        #region Properties

        /// <summary>
        /// Identifies the section; empty until the chapter is saved.
        /// </summary>
        public Guid Id { get; set; }
        public string Text { get; set; }
        public byte[] Data { get; set; }
        public string DataName { get; set; }
        public BookTextType Type { get; set; }

        /// <summary>
        /// Position of the section in its chapter, from 1.
        /// </summary>
        public int SequenceNo { get; set; }

        /// <summary>
        /// The chapter the section belongs to.
        /// </summary>
        public BookChapter ParentChapter { get; set; }

        /// <summary>
        /// Where the section stands: book, chapter and paragraph; null for a section outside a
        /// book.
        /// </summary>
        public BookLocation ResourceLocation
        {
            get
            {
                if (ParentChapter == null || ParentChapter.ParentBook == null)
                {
                    return null;
                }
                return new BookLocation(ParentChapter.ParentBook, ParentChapter, SequenceNo);
            }
        }

        #endregion

        #region Constructors

        public ChapterText()
        {
        }

        public ChapterText(Guid id)
        {
            Id = id;
        }

        #endregion
    }
}
