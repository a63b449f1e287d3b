namespace Component.Bookmarks.Data
{
    // The numbers must match the values stored in the database!
    public enum BookmarkType
    {
        /// <summary>
        /// Values are counted from 0 in order, so new members must be appended at the end to keep
        /// stored numbers valid.
        /// </summary>
        BibleLocation = 0,
        BookLocation,
        File,
        WebAddress,
        Text
    }
}
