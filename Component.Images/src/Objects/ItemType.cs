namespace Component.Images.Objects
{
    /// <summary>
    /// Indicates the type of media Item selected
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// The order matters, because ReadOnlySortedChildItems sorts by this value and so lists
        /// Folder first. The saved XML stores the names.
        /// </summary>
        Folder, Drawing, Picture, Map
    }
}
