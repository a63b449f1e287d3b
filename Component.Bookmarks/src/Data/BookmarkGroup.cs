/*
 * Represents a folder of bookmarks in the tree and forwards its own create, update and remove
 * calls, and those for its bookmarks, to BookmarksManager. It also keeps an optional 16x16 PNG
 * icon in Bookmarks\Images under the user's local settings folder. CreateBookmarkImage can copy
 * and shrink a picture there, delete the previous copy and load the result into Image.
 * ImageLocation keeps just the file name, and each use rebuilds the full path from the settings
 * folder and the two folder constants.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bible.Common;
using System.Collections.ObjectModel;
using Bible.Common.Actions;
using System.Windows.Controls;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Component.Bookmarks.Data
{
    public class BookmarkGroup : BookmarkBase
    {
        #region Constants

        internal const string BOOKMARKSFOLDER = "Bookmarks";
        internal const string BOOKMARKSIMAGESFOLDER = "Images";

        #endregion

        #region Fields and Properties
             
        public Guid GroupId { get; set; }

        public Guid? ParentGroupId { get; set; }

        /// <summary>
        /// Holds a file name only, or null, and the full path is rebuilt from the settings folder,
        /// BOOKMARKSFOLDER and BOOKMARKSIMAGESFOLDER; only CreateBookmarkImage assigns it.
        /// </summary>
        public string ImageLocation { get; private set; }

        #endregion

        #region Constructors
 
        public BookmarkGroup () : base(BookmarkNodeType.Group)
        {
        }
      
        #endregion

        #region Public Methods

        /// <summary>
        /// The control uses the returned collection directly as the tree's ItemsSource, so adding
        /// to or removing from it changes the groups shown at the root.
        /// </summary>
        public static ObservableCollection<BookmarkGroup> GetBookmarkGroups()
        {
            return BookmarksManager.GetBookmarkGroups();
        }

       public void CreateBookmarkGroup()
        {
            BookmarksManager.CreateBookmarkGroup(this);
        }

        /// <summary>
        /// A null or empty path clears both Image and ImageLocation. Every exception is swallowed,
        /// so callers get no sign of failure and the group keeps whatever state had been reached.
        /// </summary>
        public void CreateBookmarkImage(string path, bool copyLocal)
        {
            try
            {
                if (!String.IsNullOrEmpty(path))
                {
                    // With copyLocal the source may be anywhere: it is shrunk into a new file
                    // whose random name has its dot removed and gets a .png extension. Without
                    // copyLocal only the file name of path is kept, and that file is read from the
                    // images folder.
                    if (copyLocal)
                    {
                        // Create new image path.
                        string newFilePath = Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(),
                                            BOOKMARKSFOLDER, BOOKMARKSIMAGESFOLDER,
                                            Path.GetRandomFileName().Replace(".", "") + ".png");

                        // Copy, resize and save the image.
                        if (File.Exists(path))
                        {
                            // Create folder structure if needed.
                            Directory.CreateDirectory(Path.GetDirectoryName(newFilePath));
                            ResizeAndSaveImage(path, newFilePath);
                        }
                        else
                        {
                            // A missing source file writes nothing, and the group keeps its icon.
                            return;
                        }

                        // Delete any existing image at the old path.
                        if (!String.IsNullOrEmpty(ImageLocation))
                        {
                            // This must run before ImageLocation is reassigned below, because the
                            // old file's path is built from the previous ImageLocation; a failed
                            // delete is ignored.
                            this.Image = null;
                            string oldImagePath = Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(),
                               BOOKMARKSFOLDER, BOOKMARKSIMAGESFOLDER, ImageLocation);
                            try
                            {
                                File.Delete(oldImagePath);
                            }
                            catch
                            {
                                // Ignore any errors.
                            }
                        }

                        // Continue with the new image path.
                        path = newFilePath;

                    }

                    this.ImageLocation = Path.GetFileName(path);

                    string imagePath = Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(),
                       BOOKMARKSFOLDER, BOOKMARKSIMAGESFOLDER, ImageLocation);

                    // Create an image from the file's bytes, so the file is not held and can be
                    // deleted when the icon is replaced.
                    Image = BitmapFrame.Create(new MemoryStream(File.ReadAllBytes(imagePath)));
                }
                else
                {
                    // Only the in-memory icon and name are cleared; no file is deleted here.
                    this.Image = null;
                    this.ImageLocation = null;
                }
            }
            catch
            {
                // Do not throw errors.
            }
        }

        /// <summary>
        /// Resizes the image to 16x16 pixels and saves it as PNG.
        /// </summary>
        /// <param name="originalFile">The original image file.</param>
        /// <param name="newFile">The file to save the resized image to.</param>
        void ResizeAndSaveImage(string originalFile, string newFile)
        {
            // The whole source is stretched into a fixed 16x16 bitmap without keeping its aspect
            // ratio, so a 64x32 picture is scaled by 1/4 across and by 1/2 down.
            int newWidth = 16;
            int newHeight = 16;

            // Get image.
            using (System.Drawing.Image sourceImage = System.Drawing.Image.FromFile(originalFile))
            {
                // Create bitmap.
                using (System.Drawing.Bitmap bmPhoto = new System.Drawing.Bitmap(newWidth, newHeight))
                {
                    using (Graphics gfxResize = Graphics.FromImage(bmPhoto))
                    {
                        // Resize.
                        gfxResize.SmoothingMode = SmoothingMode.AntiAlias;
                        gfxResize.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        gfxResize.DrawImage(sourceImage, 0, 0, bmPhoto.Width, bmPhoto.Height);
                    }

                    // Save.
                    bmPhoto.Save(newFile, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }



        #endregion

        #region Methods

        /// <summary>
        /// Only the stored group is removed, so the caller must also drop it from the tree's
        /// collection, as the control does right after this call.
        /// </summary>
        internal void RemoveBookamrkGroup()
        {
            BookmarksManager.RemoveBookamrkGroup(GroupId);
        }

        internal void UpdateBookmarkGroup()
        {
            BookmarksManager.UpdateBookmarkGroup(this);
        }

        /// <summary>
        /// Has the same effect as Bookmark.RemoveBookamrk, but detaches the bookmark from this
        /// group's Children instead of from its Parent.
        /// </summary>
        internal void RemoveBookamrk(Bookmark bookmark)
        {
            BookmarksManager.RemoveBookmark(bookmark.BookmarkId);
            this.Children.Remove(bookmark);
        }

        internal static void UpdateBookmark(Bookmark bookmark)
        {
            BookmarksManager.CreateOrUpdateBookmark(bookmark);
        }

        /// <summary>
        /// Parent is set before saving so that a later Bookmark.RemoveBookamrk can reach
        /// Parent.Children. The bookmark is not added to Children here; the control does that after
        /// this returns.
        /// </summary>
        internal void CreateNewBookmark(Bookmark bookmark)
        {
            bookmark.Parent = this;
            BookmarksManager.CreateOrUpdateBookmark(bookmark);
        }

        #endregion
    }
}
