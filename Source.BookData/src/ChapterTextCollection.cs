using System.Collections.ObjectModel;

namespace Source.BookData
{
    /// <summary>
    /// The sections of one chapter: each section added gets the chapter as its parent.
    /// </summary>
    public class ChapterTextCollection : ObservableCollection<ChapterText>
    {
        private readonly BookChapter _owner;

        public ChapterTextCollection(BookChapter owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, ChapterText item)
        {
            item.ParentChapter = _owner;
            base.InsertItem(index, item);
        }
    }
}
