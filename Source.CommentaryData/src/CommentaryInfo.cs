/*
 * Describes one commentary resource and keeps a static cache of the commentaries found in the
 * application's Comm folder. FindAvailableCommentaries fills that cache through CommentaryManager
 * only when it is empty. DeleteSourceFile and SaveCommentaryInfo change files on disk, adjust the
 * cache, then call NotifyNumberOfAvailableResourcesChanged, which empties the cache and raises the
 * static AvailableResourcesChanged event, so the next lookup rescans the folder. The comment
 * methods pass SourcePath to CommentaryManager, so SourcePath must be set, by the constructor or a
 * save, before they are used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Bible.Data.Common;
using Source.BibleData;
using Bible.Common;
using Bible.Common.Resource;
using Source.CommentaryData.Resource;

namespace Source.CommentaryData
{
    #region CommentaryInfo

    public class CommentaryInfo : INotifyPropertyChanged, IStudyResource
    {
        #region Begin ... Properties

        /// <summary>
        /// Folder name under the application root, used by lookup, deletion of unmatched names, and
        /// the default save path.
        /// </summary>
        internal const string GLOBALCOMMENTARIESFOLDER = "Comm";
        private string _title;
        private string _code;

        public string SourcePath { get; private set; }
        public String Title
        {
            get { return _title; }
            set { 
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public String Code {
            get { return _code; } 
            set { 
                _code = value;
                OnPropertyChanged("Code");
            }
        }
        public Version Version { get; set; }
        public string Language { get; set; }
       
        public String Copyright { get; set; }
       
        public string Type { get; set; }

        public ExtendedPropertyCollection ExtendedProperties { get; private set; }

        #endregion
       
        #region static readonly
        /// <summary>
        /// Shared by all instances. FindAvailableCommentaries may replace it with the manager's
        /// result, and every notification clears it.
        /// </summary>
        private static ObservableCollection<CommentaryInfo> AvailableCommentaries { get; set; } = new ObservableCollection<CommentaryInfo>();

        #endregion

        #region Constructors

        /// <summary>
        /// SourcePath stays null here, which SaveCommentaryInfo treats as a new commentary.
        /// </summary>
        public CommentaryInfo()
        {
            Type = "Commentary";
            Version = new Version(1, 1, 0, 0);
            this.ExtendedProperties = new ExtendedPropertyCollection();
        }

        public CommentaryInfo(String sourcePath)
            : this()
        {
            this.SourcePath = sourcePath;
        }
        #endregion

        #region interface INotifyPropertyChanged 

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String name)
        {
            // Copying the delegate to a local means a subscriber removed between the check and the
            // call cannot leave a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Public Static Functions

        /// <summary>this function will try to locate available commentaries in the application folder</summary>
        /// <returns>The commentaries that are found</returns>
        public static Collection<CommentaryInfo> FindAvailableCommentaries()
        {
            // An empty cache triggers a rescan, so if the folder holds no commentaries every call
            // scans again.
            if (AvailableCommentaries == null || AvailableCommentaries.Count == 0)
            {
                Collection<String> folders = new Collection<string>();
                folders.Add(System.IO.Path.Combine(CommonFunctions.GetApplicationRootFolder(), GLOBALCOMMENTARIESFOLDER));

                AvailableCommentaries = CommentaryManager.GetAvailalbeCommentaries(folders);
            }
            return AvailableCommentaries;
        }

       
        /// <summary>
        /// Delete a source file
        /// </summary>
        /// <param name="fileName"></param>
        public static void DeleteSourceFile(String fileName)
        {
            if (!String.IsNullOrEmpty(fileName))
            {

                // A rooted path is matched against cached entries by full path, ignoring case, and
                // is deleted whether or not a cached entry matched; the event then fires with a
                // possibly null resource.
                if (System.IO.Path.IsPathRooted(fileName))
                {
                    CommentaryInfo tobeDeleted = AvailableCommentaries.FirstOrDefault(b => b.SourcePath.Equals(fileName, StringComparison.CurrentCultureIgnoreCase));
                    CommentaryManager.DeleteSourceFile(null, fileName);

                    if (tobeDeleted != null)
                    {
                        AvailableCommentaries.Remove(tobeDeleted);
                    }
                    NotifyNumberOfAvailableResourcesChanged(ResourceChangeType.Deleted, tobeDeleted);
                }
                else
                {
                    // A bare name is matched on file name alone, so "abc.cm" matches a cached
                    // "C:\App\Comm\ABC.cm", and the cached entry's full path is what gets deleted.
                    CommentaryInfo tobeDeleted = AvailableCommentaries.FirstOrDefault(b => System.IO.Path.GetFileName(fileName).Equals(System.IO.Path.GetFileName(b.SourcePath), StringComparison.CurrentCultureIgnoreCase));
                    if (tobeDeleted != null)
                    {
                        CommentaryManager.DeleteSourceFile(null, tobeDeleted.SourcePath);

                        AvailableCommentaries.Remove(tobeDeleted);
                        NotifyNumberOfAvailableResourcesChanged(ResourceChangeType.Deleted, tobeDeleted);
                    }
                    else
                    {
                        // No cached match: CommentaryManager is given the Comm folder to resolve
                        // the name, and the event reports no specific resource.
                        Collection<String> folders = new Collection<string>();
                        folders.Add(System.IO.Path.Combine(CommonFunctions.GetApplicationRootFolder(), GLOBALCOMMENTARIESFOLDER));
                        CommentaryManager.DeleteSourceFile(folders, fileName);
                        NotifyNumberOfAvailableResourcesChanged(ResourceChangeType.Deleted, null);
                    }
                }
            }
        }
        #endregion

        public void SaveCommentaryInfo()
        {

            Boolean isNew = false;
            // A missing SourcePath marks a new commentary, whose file is named from Code; Code
            // "KJVC" gives <root>\Comm\KJVC.cm.
            if (String.IsNullOrEmpty(this.SourcePath))
            {
                //this commentary is new;

                isNew = true;
                this.SourcePath = System.IO.Path.Combine(CommonFunctions.GetApplicationRootFolder(), GLOBALCOMMENTARIESFOLDER, this.Code + ".cm");

                // An existing file at that path is deleted, retrying up to 10 times with a 500 ms
                // pause after each failure, so at most about five seconds pass. Success sets tries
                // to 100 so the loop ends after the increment; each pass also drops a cached entry
                // whose Code matches, ignoring case.
                if (System.IO.File.Exists(this.SourcePath))
                {
                    int tries = 0;
                    while (tries < 10)
                    {
                        try
                        {
                            System.IO.File.Delete(this.SourcePath);
                            tries = 100; //to get out of loop
                        }
                        catch
                        {
                            System.Threading.Thread.Sleep(500);
                        }

                        CommentaryInfo toBeRemoved = AvailableCommentaries.FirstOrDefault(c => c.Code.Equals(Code, StringComparison.OrdinalIgnoreCase));
                        if (toBeRemoved != null)
                            AvailableCommentaries.Remove(toBeRemoved);
                        tries++;
                    }
                }
            }
            // The instance is added to the cache only when new. The notification that follows
            // clears the cache anyway, so the next FindAvailableCommentaries rescans.
            CommentaryManager.SaveCommentaryInfo(this, true);
            if (isNew)
            {
                AvailableCommentaries.Add(this);
            }
            NotifyNumberOfAvailableResourcesChanged(isNew ? ResourceChangeType.New : ResourceChangeType.Modified, this);
        }

        /// <summary>
        /// Same call as AddComment; CommentaryManager decides whether the comment is added or
        /// replaced.
        /// </summary>
        public void UpdateComment(Comment comment)
        {
            CommentaryManager.AddOrUpdateComment(this.SourcePath, comment, true);
        }

        /// <summary>
        /// Reads the comments for the given range from the file at SourcePath.
        /// </summary>
        public Collection<Comment> GetCommentFor(VerseRange verseRange)
        {
            return CommentaryManager.GetCommentFor(this.SourcePath, verseRange, true);
        }

        public void AddComment(Comment comment)
        {
            CommentaryManager.AddOrUpdateComment(this.SourcePath, comment, true);
        }


        /// <summary>
        /// Writes several new comments in one call to the file at SourcePath.
        /// </summary>
        public void AddNewCommentaryEntries(Collection<Comment> comments)
        {
            CommentaryManager.AddNewCommentaryEntries(this.SourcePath, comments, true);
        }
        /// <summary>
        /// Delete a comment
        /// </summary>
        /// <param name="commentId">the id of the comment to be deleted</param>
        public void DeleteComment(Guid commentId)
        {
            // Removes the comment with this id from the file at SourcePath.
            CommentaryManager.DeleteComment(this.SourcePath, commentId, true);
        }

        internal static void NotifyNumberOfAvailableResourcesChanged(ResourceChangeType changeType, IStudyResource affectedResource)
        {
            // Clearing first means a handler that calls FindAvailableCommentaries gets a fresh
            // scan rather than the old list.
            AvailableCommentaries.Clear();
            if (AvailableResourcesChanged != null)
            {
                AvailableResourcesChanged(new ResourcesChangedEventArgs(changeType, affectedResource));
            }
        }

        /// <summary>
        /// Static, so subscribers hear about changes to any commentary, not to one instance.
        /// </summary>
        public static event AvailableResourcesChangedEventHandler AvailableResourcesChanged;
      

    }

    #endregion

}
