using Source.BookData;

namespace Component.BookView.ViewPlugin
{
    /// <summary>
    /// What a view is asked to show: the place in the book and the words to mark in it.
    /// </summary>
    public class ViewDisplayArguments
    {
        public BookLocation TheBookLocation { get; set; }

        /// <summary>
        /// Regular expression of the words to mark; null for none.
        /// </summary>
        public string RegExTextSelection { get; set; }

        public bool RegExSelectionCaseSensitive { get; set; }

        /// <summary>
        /// What the sender asked to select, e.g. a paragraph number; may be null.
        /// </summary>
        public object SomethingToSelect { get; set; }
    }
}
