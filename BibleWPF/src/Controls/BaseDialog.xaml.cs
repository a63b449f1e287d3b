using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Bible.Module.Common.Plugin.Configuration;

namespace BibleWPF.Controls {
    /// <summary>
    /// Interaction logic for BaseDialog.xaml
    /// </summary>
    public partial class BaseDialog : Window {
        /// <summary>
        /// Configuration pages shown by this dialog; none when it shows a plain control.
        /// </summary>
        private readonly Collection<IConfigurationPage> _pages = new Collection<IConfigurationPage>();

        public BaseDialog(String title, UserControl content) {
            InitializeComponent();

            // The supplied control fills the upper grid, above the button row.
            WindowContent.Children.Add(content);
            Title = title;
        }

        /// <summary>
        /// Shows configuration pages, a tab each. OK accepts and Apply applies every page, any other
        /// close cancels them. The pages are let go at close, so that they can be shown again.
        /// </summary>
        public BaseDialog(String title, Collection<IConfigurationPage> pages) {
            InitializeComponent();

            TabControl tabs = new TabControl();
            foreach (IConfigurationPage page in pages) {
                tabs.Items.Add(new TabItem { Header = page.ConfigurationTitle, ToolTip = page.HelpInformation, Content = page });
            }
            WindowContent.Children.Add(tabs);
            Title = title;
            _pages = pages;

            Closed += (sender, e) => {
                foreach (TabItem tab in tabs.Items) {
                    tab.Content = null;
                }
                if (DialogResult != true) {
                    foreach (IConfigurationPage page in _pages) {
                        page.ConfigurationCancelled();
                    }
                }
            };
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e) {
            foreach (IConfigurationPage page in _pages) {
                page.ConfigurationAccept();
            }
            // Setting DialogResult is only valid when the window was opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e) {
            foreach (IConfigurationPage page in _pages) {
                page.ConfigurationApply();
            }
        }
    }
}
