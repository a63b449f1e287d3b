namespace Component.BibleManager.Data
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    using Component.BibleManager.DockPanel;

    /// <summary>
    /// A custom book layout (category): its name, the UI language it is shown for and its groups.
    /// </summary>
    [Serializable]
    public class CustomGroupInformation : INotifyPropertyChanged
    {
        private string _groupName;

        /// <summary>
        /// The custom group information.
        /// </summary>
        public CustomGroupInformation()
        {
            this.BibleManagerGroups = new Collection<Group>();
        }

        /// <summary>
        /// Occurs when the name changes, so that lists showing it follow a rename.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the name of the category.
        /// </summary>
        public string GroupName
        {
            get
            {
                return this._groupName;
            }

            set
            {
                this._groupName = value;
                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("GroupName"));
                }
            }
        }

        /// <summary>
        /// Gets or sets the two-letter language the category is shown for; empty for every language.
        /// </summary>
        public string LanguageFilter { get; set; }

        /// <summary>
        /// Gets or sets the groups and books of the layout.
        /// </summary>
        public Collection<Group> BibleManagerGroups { get; set; }
    }
}
