using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Bible.Module.Common.Plugin.Configuration
{
    /// <summary>
    /// Interface used for the configuration dialog.
    /// Components which deliver configuration information should
    /// implement this interface
    /// </summary>
    public interface IConfigurableComponent
    {
        Collection<IConfigurationPage> ConfigurationPages { get; }
    }

    /// <summary>
    /// Defines a configuration page for the use of the application
    /// </summary>
    public interface IConfigurationPage
    {
        /// <summary>
        /// Title for the left side list box.
        /// </summary>
        string ConfigurationTitle { get; }

        /// <summary>
        /// Name for the short cut if the configuration is opend from the main application menu
        /// </summary>
        string ShortcutButtonName {get;}

        string HelpInformation { get; }

        ImageSource HelpImage { get; }

        /// <summary>
        /// The dialog calls exactly one of Cancelled or Accept when it closes. Apply can be called
        /// earlier while the dialog stays open.
        /// </summary>
        void ConfigurationCancelled();

        void ConfigurationAccept();

        void ConfigurationApply();
    }
}
