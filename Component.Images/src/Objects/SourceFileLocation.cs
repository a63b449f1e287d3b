using System.Collections.ObjectModel;
namespace Component.Images.Objects
{
    /// <summary>
    /// One per images subfolder. It records where that folder's tree file lives, the tree itself,
    /// and whether the tree came from that file.
    /// </summary>
    internal class SourceFileLocation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceFileLocation"/> class.
        /// </summary>
        public SourceFileLocation()
        {
            // Only trees built by scanning are written back by SaveConfiguration. Trees loaded
            // from a file are left as they are.
            LoadedFromConfiguration = false;
            LocalImagesGroups = new Collection<BaseFileItem>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether [group loaded from serialization].
        /// </summary>
        /// <value>
        /// <c>true</c> if [group loaded from serialization]; otherwise, <c>false</c>.
        /// </value>
        public bool LoadedFromConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the location of the configuration.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        public string Location { get; set; }

      

        /// <summary>
        /// Gets or sets the images groups.
        /// </summary>
        /// <value>
        /// The images groups.
        /// </value>
        public Collection<BaseFileItem> LocalImagesGroups { get; set; }
    }
}
