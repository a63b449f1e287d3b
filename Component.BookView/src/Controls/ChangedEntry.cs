/*
 * Holds an entry string and its explanation as two plain settable properties.
 */
namespace Component.BookView.Controls
{
    class ChangedEntry
    {
        public string Entry { get; set; }
        public string EntryExplanation { get; set; }
        public ChangedEntry()
        {
        }
    }
}
