namespace Component.BibleManager.Data
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// The explorer configuration.
    /// </summary>
    [Serializable]
    public class ExplorerConfiguration
    {
        /// <summary>
        /// The no grouping constant.
        /// </summary>
        public const string NOGROUPS = "NOGROUPS";

        /// <summary>
        /// The default grouping constant.
        /// </summary>
        public const string DEFAULTGROUPS = "DEFAULTGROUPS";

        /// <summary>
        /// Gets or sets the bible management groups.
        /// </summary>
        public ObservableCollection<CustomGroupInformation> BibleManagerGroups { get; set; }

        /// <summary>
        /// Gets or sets the name of the group to show.
        /// </summary>
        public string GroupNameToShow { get; set; }

        /// <summary>
        /// The explorer configuration.
        /// </summary>
        public ExplorerConfiguration()
        {
            // Created here so a new configuration never has a null group list; the explorer calls
            // Count and Where on it without a null check.
            this.BibleManagerGroups = new ObservableCollection<CustomGroupInformation>();
        }
    }
}
