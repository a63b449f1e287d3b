/*
 * A single bookmark node in a group's tree that stores where it points and its text, and passes
 * saving and removal to BookmarksManager keyed by BookmarkId.
 */
using System;

namespace Component.Bookmarks.Data
{
    public class Bookmark : BookmarkBase
    {
        #region Fields and Properties

        public BookmarkGroup Parent { get; set; }
        
        public Guid BookmarkId { get; set; }
        
        public BookmarkType Type { get; set; }
        
        public string Location { get; set; }

        public string Text { get; set; }


        #endregion
        #region Constructors

        public Bookmark():base(BookmarkNodeType.Bookmark)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The stored record is deleted first and the node is then detached from Parent.Children,
        /// so Parent must already be set, as BookmarkGroup.CreateNewBookmark does.
        /// </summary>
        internal void RemoveBookamrk()
        {
            BookmarksManager.RemoveBookmark(BookmarkId);
            Parent.Children.Remove(this);
        }

        internal void Update()
        {
            BookmarksManager.CreateOrUpdateBookmark(this);
        }

        #endregion
    }
}
