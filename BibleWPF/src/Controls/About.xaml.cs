/*
 * An About page that plugs into the configuration dialog as an IConfigurationPage, filling its
 * text blocks from localized resources in the constructor and returning resource strings for its
 * title, shortcut button name and help text.
 */
using System.Windows;
using System.Windows.Controls;
using BibleWPF.Properties;
using Bible.Module.Common.Plugin.Configuration;
using System.Windows.Media;

namespace BibleWPF.Controls
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : UserControl, IConfigurationPage
    {
        public About()
        {
            // The named text blocks are only set up by InitializeComponent, so all text
            // assignments must follow it.
            InitializeComponent();

            SoftwareNameText.Text = BibleWPF.Properties.Resources.AppAboutSoftwareName;
            // The software version resource is inserted into the placeholder of the version format
            // string.
            VersionText.Text = string.Format(BibleWPF.Properties.Resources.AppAboutVersionText, BibleWPF.Properties.Resources.AppAboutSoftwareVersion);
            CopyrightText.Text = BibleWPF.Properties.Resources.AppAboutSoftwareCopyrightShortText;
            HelpInformationText.Text = BibleWPF.Properties.Resources.AboutHelpInformationText;
        }

        public string ConfigurationTitle
        {
            get { return BibleWPF.Properties.Resources.AboutConfigurationTitleText; }
        }

        public string ShortcutButtonName
        {
            get { return BibleWPF.Properties.Resources.AboutShortcutButtonName; }
        }

        public string HelpInformation
        {
            get { return BibleWPF.Properties.Resources.AboutHelpInformationText; }
        }

        public ImageSource HelpImage
        {
            // Returning null means the page supplies no help image.
            get { return null; }
        }

        /// <summary>
        /// Cancel, accept and apply do nothing, because the page only shows fixed text.
        /// </summary>
        public void ConfigurationCancelled()
        {

        }

        public void ConfigurationAccept()
        {

        }

        public void ConfigurationApply()
        {

        }
    }
}
