using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Bible.Common;
using Bible.Common.Actions;
using Bible.Common.XML;
using Component.Images.Objects;
using Component.Images.Properties;
using Source.ImageData;

namespace Component.Images.DockPanels
{
    /// <summary>
    /// Interaction logic for ImagesManagerPanel.xaml
    /// </summary>
    public partial class ImagesManagerPanel
    {
        /// <summary>
        /// The trailing separator matters. The scan strips this folder's path length from each
        /// subfolder path, so the remainder starts at the subfolder name. Example:
        /// "C:\App\Images\Maps" becomes "Maps".
        /// </summary>
        private const string IMAGES_FOLDER = @"Images\";
        private const string DEFAULT_FILE = "Default";
        /// <summary>
        /// Tree files use this extension. Files with it are skipped when renaming.
        /// </summary>
        private const string IMAGES_CONFIG_EXT = ".mgmp";

        /// <summary>
        /// Gets or sets the images groups.
        /// </summary>
        /// <value>
        /// The images groups.
        /// </value>
        private Collection<BaseFileItem> ImagesGroups { get; set; }
        /// <summary>
        /// Gets or sets the local loaded groups from serialization.
        /// </summary>
        /// <value>
        /// The group loaded from serialization.
        /// </value>
        private Collection<SourceFileLocation> LocalFiles { get; set; }

      

        /// <summary>
        /// Set once the tree is built. Before that SaveConfiguration writes nothing, so closing
        /// early creates no tree files.
        /// </summary>
        private bool _isLoaded = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagesManagerPanel"/> class.
        /// </summary>
        public ImagesManagerPanel()
        {
            InitializeComponent();
            LocalFiles = new Collection<SourceFileLocation>();
            ImagesGroups = new Collection<BaseFileItem>();
        }

        /// <summary>
        /// Gets the images config file.
        /// </summary>
        /// <param name="imagePath">The image path.</param>
        /// <returns>File path</returns>
        private string GetImagesConfigFile(string imagePath)
        {
            // Checking localized files first.
            string fileName = Thread.CurrentThread.CurrentCulture.Name;
            // Lookup order: current culture (e.g. "en-US.mgmp"), then its parent ("en.mgmp"), then
            // "Default.mgmp".
            string filePath = Path.Combine(imagePath, fileName + IMAGES_CONFIG_EXT);
            if (File.Exists(filePath))
            {
                return filePath;
            }
            // Checking parent localized file if its different from current culture.
            fileName = Thread.CurrentThread.CurrentCulture.Parent.IetfLanguageTag;
            filePath = Path.Combine(imagePath, fileName + IMAGES_CONFIG_EXT);
            if (File.Exists(filePath))
            {
                return filePath;
            }
            fileName = DEFAULT_FILE;
            // Returned even when missing. Callers check existence, and a scanned tree is later
            // saved to this path.
            return Path.Combine(imagePath, fileName + IMAGES_CONFIG_EXT);
        }

        /// <summary>
        /// Reads the files.
        /// </summary>
        private void ReadFiles()
        {
            string folder = Path.Combine(CommonFunctions.GetApplicationRootFolder(), IMAGES_FOLDER);

            // Fills LocalFiles before the merge below.
            GetImagesFiles(folder);

            // for  merged local files UI
            foreach (var sourceFile in LocalFiles)
            {
                foreach (var item in sourceFile.LocalImagesGroups)
                {
                    // Joins top-level groups by name, so subfolder trees sharing a top-level name
                    // become one node.
                    MergeGroups(ImagesGroups, item);
                }
            }
            ImagesTreeItems.ItemsSource = ImagesGroups;
            _isLoaded = true;
        }

        /// <summary>
        /// Gets the images files.
        /// </summary>
        /// <param name="directory">The directory.</param>
        private void GetImagesFiles(string directory)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            IEnumerable<string> directories = Directory.EnumerateDirectories(directory);
            foreach (var directoryPath in directories)
            {
                // A folder with a tree file is loaded from it and not scanned or recursed into, so
                // that file must describe its subfolders too.
                string configFile = GetImagesConfigFile(directoryPath);
                SourceFileLocation sourceFile = new SourceFileLocation();
                sourceFile.Location = configFile;
                if (File.Exists(configFile))
                {
                    // load from config file.
                    sourceFile.LocalImagesGroups = Serialization.XmlDeserialize<Collection<BaseFileItem>>(configFile);
                    sourceFile.LoadedFromConfiguration = true;
                }
                else
                {
                    // Manual process. The list is read whole before the renaming, so that renamed
                    // files are not met again.
                    IEnumerable<string> files = Directory.GetFiles(directoryPath);
                    Group parentFolder = null;
                    // Only process if there is existing files
                    if (files.Count() > 0)
                    {
                        string imageFolder = Path.Combine(CommonFunctions.GetApplicationRootFolder(), IMAGES_FOLDER);
                        string reducedNamespacePath = directoryPath.Substring(imageFolder.Length);
                        // "Maps\World" splits to Maps > World. Files are added to the deepest
                        // group.
                        string[] folders = reducedNamespacePath.Split(new char[] { '\\', '/' });
                        parentFolder = new Group() {ItemType = ItemType.Folder, Name = folders[0]};
                        sourceFile.LocalImagesGroups.Add(parentFolder);
                        // if the count is  > 1 add the sub folder
                        for (int i = 1; i < folders.Length; i++)
                        {
                            var child = new Group() {ItemType = ItemType.Folder, Name = folders[i]};
                            parentFolder.ChildGroups.Add(child);
                            parentFolder = child;
                        }
                    }

                    // Numbering restarts at 1 in every folder.
                    int fileCount = 1;
                    foreach (var file in files)
                    {
                        string fileExt = Path.GetExtension(file);
                        if (fileExt.Equals(IMAGES_CONFIG_EXT))
                        {
                            continue;
                        }
                        // Create a new file name
                        var parentDirName = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(file));
                        // The third file "x.png" in Maps becomes "Maps000003.png". Numbers past
                        // six digits just widen.
                        var fullFileName = string.Format("{0}{1:d6}{2}",parentDirName, fileCount, fileExt);
                        // Rename all the files.
                        string newFilePath = Path.Combine(Path.GetDirectoryName(file), fullFileName);
                        // File.Move throws IOException if a file with the new name already exists,
                        // which ends the scan.
                        File.Move(file, newFilePath);
                        var sourceFileItem = new SourceFile()
                        {
                            Description = Path.GetFileNameWithoutExtension(file),
                            Name = Path.GetFileNameWithoutExtension(file),
                            ItemType = ItemType.Drawing,
                            FileLocation = newFilePath.Substring(CommonFunctions.GetApplicationRootFolder().Length)
                        };
                        // Scanned files are always typed Drawing.
                        parentFolder.ChildGroups.Add(sourceFileItem);
                        fileCount++;
                    }
                }
                // Null can come from deserialization. Empty trees are dropped, so they are never
                // saved.
                if (sourceFile.LocalImagesGroups != null
                    && sourceFile.LocalImagesGroups.Count > 0)
                {
                    LocalFiles.Add(sourceFile);
                }
                // Process next folder after this one's tree, so that its subfolders are merged into
                // that tree and saved with it.
                if (!sourceFile.LoadedFromConfiguration)
                {
                    GetImagesFiles(directoryPath);
                }
            }
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        public void SaveConfiguration()
        {
            if (_isLoaded)
            {
                foreach (var item in LocalFiles)
                {
                    // Saving scanned trees means the next start loads them instead of renaming the
                    // files again.
                    if (!item.LoadedFromConfiguration)
                    {
                        Serialization.XmlSerialize(item.LocalImagesGroups, item.Location);
                    }
                }
            }
        }

        /// <summary>
        /// Merges the groups.
        /// </summary>
        /// <param name="groups">The images groups.</param>
        /// <param name="mediaItem">The media item.</param>
        private void MergeGroups(Collection<BaseFileItem> groups, BaseFileItem mediaItem)
        {
            if (groups != null)
            {
                // Names match case-sensitively at each level.
                var item = groups.FirstOrDefault(i => i.Name.Equals(mediaItem.Name));
                if (item == null)
                {
                    // Added by reference, so the displayed tree shares objects with the LocalFiles
                    // trees: a subfolder's tree is merged into its folder's and saved with it.
                    groups.Add(mediaItem);
                }
                else
                {
                    var group = item as Group;
                    // If a file already holds this name, the incoming item is dropped.
                    if (group != null)
                    {
                        var subGroup = mediaItem as Group;
                        if (subGroup != null)
                        {
                            foreach (var i in subGroup.ChildGroups)
                            {
                                MergeGroups(group.ChildGroups, i);
                            }
                        }
                        else
                        {
                            var source = mediaItem as SourceFile;
                            if (source != null)
                            {
                                // A file whose name matches a group is placed inside that group.
                                group.ChildGroups.Add(source);
                            }
                        }

                    }

                }
            }
        }
      
      

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        /// The <see cref="RoutedEventArgs" /> instance containing the event data.
        /// </param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred at Background priority so the panel renders before the scan. The scan still
            // runs on the UI thread, once: the panel is loaded again each time its tab is shown.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (!_isLoaded)
                {
                    ReadFiles();
                }
            }));
        }

        

        /// <summary>
        /// Handles the MouseDoubleClick event of the ImagesTreeItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        /// The <see cref="MouseButtonEventArgs" /> instance containing the event data.
        /// </param>
        private void ImagesTreeItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ImagesTreeItems.SelectedItem != null)
            {
                // Folders ignore double-clicks.
                SourceFile item = ImagesTreeItems.SelectedItem as SourceFile;
                if (item != null)
                {
                    // The debug note is sent only when a listener exists.
                    if (MessengerInfoMessage.CanHandleMessages)
                    {
                        MessengerInfoMessage.SendMessage(
                        Properties.Resources.ModuleName, string.Format("{0} {1} {2}", Properties.Resources.OpenText, item.ItemType.ToString(), item.Name),
                        MessageType.Debug);
                    }
                    switch (item.ItemType)
                    {
                        // Map opens as a Viewer document. Drawing and Picture are sent as Video,
                        // and Folder does nothing.
                        case ItemType.Map:
                            MessengerOpenDocument.Open(
                                Properties.Resources.ModuleName,
                                new OpenImageDocumentEventArgs(
                                    item.FileLocation,
                                    Properties.Resources.ModuleName,
                                    DocumentType.Viewer,
                                    item.Name,
                                    CommonFunctions.GetImage(Properties.Resources.ImagesManager16),
                                    item.Description,
                                    null));
                            break;
                        case ItemType.Drawing:
                        case ItemType.Picture:
                            MessengerOpenDocument.Open(
                             Properties.Resources.ModuleName,
                             new OpenImageDocumentEventArgs(
                                 item.FileLocation,
                                 Properties.Resources.ModuleName,
                                 DocumentType.Video,
                                 item.Name,
                                 CommonFunctions.GetImage(Properties.Resources.ImagesManager16),
                                 item.Description,
                                 null));
                            break;
                    }   
                }
            }
        }
    }
}
