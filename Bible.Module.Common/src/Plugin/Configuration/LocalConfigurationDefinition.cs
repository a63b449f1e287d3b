/*
 * Describes the configuration dialog that a component may offer. It holds the dialog's pages, help
 * image, title and text, its optional height and width, and the user area it acts on.
 */
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Bible.Module.Common.Plugin.Configuration
{
    public enum ConfigurationForType
    {
        CurrentCommandGroup,
        SearchGroup,
        FontGroup,
        ParagraphGroup, 
        ClipboardGroup
    }

    public class LocalConfigurationDefinition
    {
        public Collection<IConfigurationPage> ConfigurationPages { get; set; }

        public Image HelpImage { get; set; }

        public string HelpTitle { get; set; }

        private string _helpText;

        /// <summary>
        /// Non-empty help text gets a trailing full stop, as in CommandToolItem.ToolTipText; null
        /// and empty values are stored unchanged.
        /// </summary>
        public string HelpText
        {
            get { return _helpText; }
            set
            {
                _helpText = value;
                if (!string.IsNullOrEmpty(_helpText) && !_helpText.EndsWith("."))
                {
                    _helpText += ".";
                }
            }
        }

        public string DialogTitle { get; set; }

        public double? DesiredHeight { get; set; }

        public double? DesiredWidth { get; set; }

        public ConfigurationForType ConfigurationFor { get; set; }
    }
}
