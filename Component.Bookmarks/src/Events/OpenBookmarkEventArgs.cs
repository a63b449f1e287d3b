/*
 * Carries the bookmark a user chose to open from the bookmarks panel.
 */
using System;

namespace Component.Bookmarks.Events
{
	class OpenBookmarkEventArgs : EventArgs
	{
		public Data.Bookmark BookmarkItem { get; private set; }

		public OpenBookmarkEventArgs(Data.Bookmark bookmark)
		{
			BookmarkItem = bookmark;
		}
	}
}
