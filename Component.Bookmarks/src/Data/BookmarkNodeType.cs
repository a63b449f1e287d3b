/*
 * Distinguishes group nodes from bookmark nodes; Group is zero.
 */
namespace Component.Bookmarks.Data
{
    public enum BookmarkNodeType
    {
        Group = 0,
        Bookmark
    }
}
