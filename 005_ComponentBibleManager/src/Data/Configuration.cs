namespace Component.BibleManager.Data
{
    using System;
    using System.Collections.ObjectModel;

    using Bible.Common;
    using Bible.Module.Common;

    /// <summary>
    /// The configuration.
    /// </summary>
    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// Gets or sets the explorer configuration.
        /// </summary>
        public ExplorerConfiguration ExplorerConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the selected bibles.
        /// </summary>
        public Collection<string> SelectedBibles { get; set; }

        /// <summary>
        /// The configuration.
        /// </summary>
        public Configuration()
        {
            // Both members are created here, so a new Configuration starts with an empty explorer
            // configuration and no selected Bibles, never null.
            this.ExplorerConfiguration = new ExplorerConfiguration();
            this.SelectedBibles = new Collection<string>();
        }


    }
}
