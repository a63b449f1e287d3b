using System.Collections.ObjectModel;

namespace Source.BookData
{
    /// <summary>
    /// Carries what a book search needs: the books to search, the text to find and whether letter
    /// case must match.
    /// </summary>
    public class BookSearchParameters
    {
        public Collection<BookInfo> BooksToSearch { get; set; }
        public string FindWhat { get; set; }
        public bool CaseSensitiveSearch { get; set; }

        public BookSearchParameters()
        {
        }
    }
}
