namespace Component.BibleManager.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;

    using Bible.Common;
    using Bible.Common.Actions;
    using Bible.Common.Data;
    using Bible.Common.XML;
    using Bible.Module.Common;
    using Component.BibleManager.Properties;
    using Source.BibleData;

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

        /// <summary>
        /// Publishes the chosen translations that are installed, in their order (leading first), as
        /// the shared setting "SelectedBibles"; with none of them installed, the first installed Bible.
        /// </summary>
        public void PublishSelectedBibles()
        {
            Collection<BibleInfo> available = BibleInfo.FindAvailableBibles() ?? new Collection<BibleInfo>();
            Collection<BibleInfo> selected = new Collection<BibleInfo>();
            foreach (string code in this.SelectedBibles)
            {
                BibleInfo bible = available.FirstOrDefault(b => code.Equals(b.Code));
                if (bible != null)
                {
                    selected.Add(bible);
                }
            }

            if (selected.Count == 0 && available.Count > 0)
            {
                selected.Add(available[0]);
            }

            SettingsBucket.DataBucket["SelectedBibles"] = selected;
        }

        /// <summary>
        /// Keeps the translations the user chose, leading first, and publishes them.
        /// </summary>
        public void SetSelectedBibles(IEnumerable<BibleInfo> bibles)
        {
            this.SelectedBibles.Clear();
            foreach (BibleInfo bible in bibles)
            {
                this.SelectedBibles.Add(bible.Code);
            }

            this.PublishSelectedBibles();
        }

        /// <summary>
        /// Writes the configuration; a failure is reported and gives false.
        /// </summary>
        public bool WriteConfiguration(string filename, object owner)
        {
            try
            {
                Serialization.XmlSerialize(this, filename);
            }
            catch (Exception ex)
            {
                MessengerInfoMessage.SendExceptionMessage(owner, Resources.FailedToSaveConfigMessageText, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the configuration; a new one when there is no file yet, or when it cannot be read
        /// (which is reported).
        /// </summary>
        public static Configuration ReadConfiguration(string filename, object owner)
        {
            if (File.Exists(filename))
            {
                try
                {
                    return Serialization.XmlDeserialize<Configuration>(filename);
                }
                catch (Exception ex)
                {
                    MessengerInfoMessage.SendExceptionMessage(owner, Resources.FailedToReadConfigMessageText, ex);
                }
            }

            return new Configuration();
        }
    }
}
