namespace Component.BibleManager.Events
{
    using Source.BibleData;

    /// <summary>
    /// The show bible books event handler.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    public delegate void ShowBibleBooksEventHandler(object sender, ShowBibleBooksEventArgs e);
}
