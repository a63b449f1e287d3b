using System;
using Source.BibleData;

namespace Source.CommentaryData
{
    #region Comment

    /// <summary>
    /// One comment of a commentary: its text, its title and the Bible places it explains.
    /// </summary>
    public class Comment
    {
        /// <summary>
        /// Identifies the comment; empty until it is first saved.
        /// </summary>
        public Guid CommentId { get; set; }

        public string CommentText { get; set; }

        /// <summary>
        /// The header shown above the text; stored as an empty string when missing.
        /// </summary>
        public string CommentTitle { get; set; }

        /// <summary>
        /// The verse ranges the comment belongs to; at least one is needed to save it.
        /// </summary>
        public VerseRangeCollection Location { get; set; }
    }

    #endregion
}
