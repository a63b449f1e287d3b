/*
 * Declares the internal delegate signature for handlers that receive OpenBookmarkEventArgs.
 */
using System;

namespace Component.Bookmarks.Events
{
    internal delegate void OpenBookmarkEventHandler(Object sender, OpenBookmarkEventArgs e);
}
