/*
 * Configuration page that shows the given plugins in one flat list, each followed directly by its
 * sub-add-ins when it has any. The list is filled later on the dispatcher. The page's title,
 * button name and help text come from the application's resources, and it has no help image.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BibleWPF.Controls
{
    /// <summary>
    /// Interaction logic for Components.xaml
    /// </summary>
    public partial class Components : UserControl, Bible.Module.Common.Plugin.Configuration.IConfigurationPage
    {
        public Components(Collection<Bible.Module.Common.Plugin.IPluginInfo> BiblePlugins)
        {
            InitializeComponent();

			// Deferred at Background priority, so the constructor returns first and the list gets
			// its items only after higher-priority dispatcher work, such as rendering, has run.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
				new Action(() =>
					{
 						// Nesting goes one level only: sub-add-ins are added without looking for
 						// sub-add-ins of their own.
 						Collection<Bible.Module.Common.Plugin.IPluginInfo> plugins = new Collection<Bible.Module.Common.Plugin.IPluginInfo>();
						foreach (Bible.Module.Common.Plugin.IPluginInfo plugin in BiblePlugins) {
							plugins.Add(plugin);
							if (plugin is Bible.Module.Common.Plugin.ISubPluginInfo) {
								foreach (Bible.Module.Common.Plugin.IPluginInfo subPlugin in (plugin as Bible.Module.Common.Plugin.ISubPluginInfo).SubAddins) {
									plugins.Add(subPlugin);
								}
							}
						}

						ModuleList.ItemsSource = plugins;
					}
			));

		}

        public string ConfigurationTitle {
            get {
                return Properties.Resources.ConfigurationConfigurationTitleText;
            }
        }

        public string ShortcutButtonName {
            get {
                return Properties.Resources.ConfigurationShortcutButtonName;
            }
        }

        public string HelpInformation {
            get {
                return Properties.Resources.ConfigurationHelpInformationText;
            }
        }

        public System.Windows.Media.ImageSource HelpImage {
            get {
                return null;
            }
        }

        /// <summary>
        /// These three do nothing, so OK, Apply and cancel leave this page as it is.
        /// </summary>
        public void ConfigurationCancelled() {
        }

        public void ConfigurationAccept() {
        }

        public void ConfigurationApply() {
        }
    }
}
